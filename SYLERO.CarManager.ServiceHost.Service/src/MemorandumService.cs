/*
 * Stores, deletes and lists notes attached to a production through an Entity Framework context,
 * opening a new context for each call and disposing it before returning. Adding saves the note
 * first and then its files, because each file needs the note's generated Id. Listing converts each
 * stored note into the model type and looks up the publisher's name in the staff table. Database
 * exceptions reach the caller unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Entity;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public class MemorandumService : IMemorandumService
    {
        /// <summary>
        /// 添加记事
        /// </summary>
        public bool AddMemorandumInfo(Model.Memorandum model)
        {
            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    entities.MemorandumInfoes.Add(model);
                    // If the first save writes no rows, the method returns false and the files are
                    // never added.
                    if (entities.SaveChanges() > 0)
                    {
                        // The files take the Id that the first save assigned to the saved model.
                        int modelId = model.Id;
                        foreach (var file in model.MemorandumFiles)
                        {
                            file.MemorandumId = modelId;
                            entities.MemorandumFiles.Add(file);
                        }
                        // The note is already saved, so the result does not depend on how many
                        // file rows the second save writes.
                        entities.SaveChanges();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 删除记事
        /// </summary>
        public bool DeleteMemorandumInfo(Model.Memorandum model)
        {
            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    // Only the Id of the passed model is used. An unknown Id returns false without
                    // saving anything.
                    var delModel = entities.MemorandumInfoes.FirstOrDefault(m => m.Id == model.Id);
                    if (delModel == null)
                        return false;
                    // The files are removed in the same save as the note, so Entity Framework
                    // commits both deletions together or neither.
                    entities.MemorandumFiles.RemoveRange(delModel.MemorandumFiles);
                    entities.MemorandumInfoes.Remove(delModel);
                    // The row count includes the file rows, so the result is true whenever
                    // anything was deleted.
                    return entities.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 获取记事集合
        /// </summary>
        public IEnumerable<Model.Memorandum> GetMemorandumInfos(int productionId)
        {
            try
            {
                List<Model.Memorandum> list = new List<Model.Memorandum>();
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    // This query is deferred and runs when the loop enumerates it, while the
                    // context is still open.
                    var modelList = entities.MemorandumInfoes.Where(m => m.ProductionId == productionId);
                    // All staff are loaded once, so each note's publisher is matched in memory
                    // rather than with one query per note.
                    var staffInfos = entities.StaffInfoes.ToList();
                    foreach (var model in modelList)
                    {
                        list.Add(ConverToMemorandum(model, staffInfos));
                    }
                }
                // The list is filled before the context is disposed. An unknown production gives
                // an empty list.
                return list;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// For example, a PublisherId of 7 with no staff row whose Id is 7 yields a PublisherName
        /// of "" rather than null.
        /// </summary>
        private Model.Memorandum ConverToMemorandum(MemorandumInfo model, List<StaffInfo> staffInfos)
        {
            Model.Memorandum memo = new Model.Memorandum();
            memo.Extend = model.Extend;
            memo.ExtendEx = model.ExtendEx;
            memo.Id = model.Id;
            memo.MemorandumFiles = model.MemorandumFiles;
            memo.Message = model.Message;
            memo.ProductionId = model.ProductionId;
            memo.PublisherId = model.PublisherId;
            memo.Time = model.Time;
            var staffInfo = staffInfos.FirstOrDefault(s => s.Id == model.PublisherId);
            memo.PublisherName = staffInfo == null ? "" : staffInfo.Name;
            return memo;
        }
    }
}
