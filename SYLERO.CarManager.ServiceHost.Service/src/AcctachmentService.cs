/*
 * Stores, deletes, updates and looks up file attachment records through the Entity Framework
 * context SYLEROCarManagerEntities, exchanging them with callers as AttachmentInfo models. Two
 * private converters translate between the model and the Attachment entity, and every public
 * method creates its own short-lived context, does its work, saves and disposes it. The methods
 * share no state, so they can be called in any order. Each one writes any exception to the console
 * and rethrows it unchanged.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public class AcctachmentService : IAttachmentService
    {
        /// <summary>
        /// Copies every model field onto a new entity. Any created or revised date at or before
        /// 1970-01-01 is replaced by 1970-01-01, so DateTime.MinValue (year 1) is stored as
        /// 1970-01-01 while 2020-05-03 passes through as is.
        /// </summary>
        private Attachment ConverToAttachment(AttachmentInfo arg)
        {
            DateTime minDate = new DateTime(1970, 1, 1);
            return new Attachment()
            {
                Id = arg.Id,
                MasterTable = arg.MasterTable,
                MasterTableKey = arg.MasterTableKey,
                FileType = arg.FileType,
                FilePath = arg.FilePath,
                FileName = arg.FileName,
                FileSize = arg.FileSize,
                FileIcon = arg.FileIcon,
                keyId = arg.FkeyId,
                CreatedDate = DateTime.Compare(arg.CreatedDate, minDate) <= 0 ? minDate : arg.CreatedDate,
                CreatedBy = arg.CreatedBy,
                CreatedByStaffId = arg.CreatedByStaffId,
                RevisedDate = DateTime.Compare(arg.RevisedDate, minDate) <= 0 ? minDate : arg.RevisedDate,
                RevisedBy = arg.RevisedBy,
                RevisedByStaffId = arg.RevisedByStaffId,
                Description = arg.Description
            };
        }
        /// <summary>
        /// Reverse mapping for query results: null MasterTableKey, CreatedByStaffId and
        /// RevisedByStaffId become 0, null dates become 1970-01-01, and a null FileSize becomes 0
        /// before the cast to float.
        /// </summary>
        private AttachmentInfo ConverToAttachmentInfo(Attachment arg)
        {
            var minDate = new DateTime(1970, 1, 1);
            return new AttachmentInfo()
            {
                Id = arg.Id,
                MasterTable = arg.MasterTable,
                MasterTableKey = arg.MasterTableKey ?? 0,
                FileType = arg.FileType,
                FilePath = arg.FilePath,
                FileName = arg.FileName,
                FileSize = (float)(arg.FileSize ?? 0),
                FileIcon = arg.FileIcon,
                FkeyId = arg.keyId,
                CreatedDate = arg.CreatedDate??minDate,
                CreatedBy = arg.CreatedBy,
                CreatedByStaffId = arg.CreatedByStaffId??0,
                RevisedDate = arg.RevisedDate ?? minDate,
                RevisedBy = arg.RevisedBy,
                RevisedByStaffId = arg.RevisedByStaffId ?? 0,
                Description = arg.Description
            };
        }
        /// <summary>
        /// 增加一个附件信息
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public int AddFiles(AttachmentInfo arg)
        {
            try
            {
                // The context is disposed when the using block ends, so the entity is attached and
                // saved within this one call.
                using (var entiites = new SYLEROCarManagerEntities())
                {
                    var attachemtn = ConverToAttachment(arg);
                    entiites.Attachments.Add(attachemtn);
                    // SaveChanges returns the number of rows written, which is 1 when the single
                    // insert succeeds.
                    return entiites.SaveChanges();
                }
            }
            catch (Exception e)
            {
                // Logging then a bare throw keeps the original stack trace for the caller.
                Console.WriteLine(e);
                throw;
            }
        }
        /// <summary>
        /// 删除附件
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public int Delete(List<AttachmentInfo> args)
        {
            try
            {
                using (var entiites = new SYLEROCarManagerEntities())
                {
                    // Each id runs its own lookup query, and ids with no matching row are skipped
                    // silently. An empty list makes no changes and returns 0.
                    foreach (var info in args)
                    {
                        var attachment = entiites.Attachments.FirstOrDefault(x => x.Id == info.Id);
                        if (attachment != null)
                            entiites.Attachments.Remove(attachment);
                    }
                    // All removals are saved together, so the result counts only the rows that
                    // were actually found and deleted.
                    return entiites.SaveChanges();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
        /// <summary>
        /// 修改附件信息
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public int Modify(AttachmentInfo arg)
        {
            try
            {
                using (var entiites = new SYLEROCarManagerEntities())
                {
                    var attachment = entiites.Attachments.FirstOrDefault(n => n.Id == arg.Id);
                    // Returning -1 lets the caller tell a missing record apart from a save that
                    // changed nothing, which returns 0.
                    if (attachment == null)
                        return -1;
                    // Every column is overwritten from the model, including the created fields.
                    // Dates are copied as given, without the 1970 adjustment that AddFiles
                    // applies.
                    attachment.MasterTable = arg.MasterTable;
                    attachment.MasterTableKey = arg.MasterTableKey;
                    attachment.FileType = arg.FileType;
                    attachment.FilePath = arg.FilePath;
                    attachment.FileName = arg.FileName;
                    attachment.FileSize = arg.FileSize;
                    attachment.FileIcon = arg.FileIcon;
                    attachment.keyId = arg.FkeyId;
                    attachment.CreatedDate = arg.CreatedDate;
                    attachment.CreatedBy = arg.CreatedBy;
                    attachment.CreatedByStaffId = arg.CreatedByStaffId;
                    attachment.RevisedDate = arg.RevisedDate;
                    attachment.RevisedBy = arg.RevisedBy;
                    attachment.RevisedByStaffId = arg.RevisedByStaffId;
                    attachment.Description = arg.Description;
                    // Returns the number of rows saved, which can be 0 when the incoming values
                    // equal the stored ones.
                    return entiites.SaveChanges();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
        /// <summary>
        /// 通过key值获取附件信息
        /// </summary>
        /// <param name="MasterTableKey"></param>
        /// <param name="FkeyId"></param>
        /// <returns></returns>
        public List<AttachmentInfo> QueryAttachmentInfos(int MasterTableKey, string FkeyId)
        {
            try
            {
                using (var entites = new SYLEROCarManagerEntities())
                {
                    var attatchementInfos = new List<AttachmentInfo>();
                    // The query is deferred and runs when the foreach below enumerates it. This
                    // happens while the context is still open, which is why the list is filled
                    // inside the using block.
                    var attachments = entites.Attachments.Where(key => key.MasterTableKey == MasterTableKey && key.keyId == FkeyId);
                    foreach (var info in attachments)
                    {
                        attatchementInfos.Add(ConverToAttachmentInfo(info));
                    }
                    // When no row matches both MasterTableKey and keyId, the result is an empty
                    // list, not null.
                    return attatchementInfos;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
        /// <summary>
        /// 通过字符串获取附件信息
        /// </summary>
        /// <param name="MasterTable"></param>
        /// <param name="FkeyId"></param>
        /// <returns></returns>
        public List<AttachmentInfo> QueryAttachmentInfos(string MasterTable, string FkeyId)
        {
            try
            {
                using (SYLEROCarManagerEntities entiites = new SYLEROCarManagerEntities())
                {
                    List<AttachmentInfo> attatchementInfos = new List<AttachmentInfo>();
                    // Same pattern as the overload above, but it matches the MasterTable name
                    // instead of the numeric key, together with keyId.
                    var attachments = entiites.Attachments.Where(key => key.MasterTable == MasterTable && key.keyId == FkeyId);
                    foreach (var info in attachments)
                    {
                        attatchementInfos.Add(ConverToAttachmentInfo(info));
                    }
                    // The converted list is fully built before the context is disposed, so the
                    // caller receives plain models that no longer depend on the database
                    // connection.
                    return attatchementInfos;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
    }
}
