/*
 * Reads and writes system settings: a single file-server (FTP) connection record and per-type
 * version records. Each method uses its own short-lived context. The FTP data is kept as one row
 * that is created on the first save and overwritten afterwards, and versions are upserted by their
 * Version and Type pair.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using System;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public class SystemConfigService : ISystemConfigService
    {
        /// <summary>
        /// 新增文件服务器信息
        /// </summary>
        public bool AddFTPHostInfo(FTPHostInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Only the first row is read or updated, so once a row exists later calls
                    // never add another; the incoming model's Id is ignored on update.
                    FTPHostInfo sys = db.FTPHostInfoes.FirstOrDefault();
                    if (sys == null)
                    {
                        db.FTPHostInfoes.Add(model);
                    }
                    else
                    {
                        sys.Directory = model.Directory;
                        sys.Ip = model.Ip;
                        sys.PassWord = model.PassWord;
                        sys.UserName = model.UserName;
                        sys.Port = model.Port;
                    }
                    // True even when no column changed, since >= 0 accepts a save of zero rows.
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        public bool AddVersionInfo(VersionInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // An existing row with the same Version and Type is updated in place instead
                    // of being added again.
                    var version = db.VersionInfoes.FirstOrDefault(v => v.Version == model.Version && v.Type == model.Type);
                    if (version != null)
                    {
                        version.Description = model.Description;
                        version.Type = model.Type;
                        version.UpdatePath = model.UpdatePath;
                        version.Version = model.Version;
                    }
                    else
                    {
                        db.VersionInfoes.Add(model);
                    }
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 获取文件服务器配置
        /// </summary>
        public FTPHostInfo GetFTPHostInfo()
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    FTPHostInfo sys = db.FTPHostInfoes.FirstOrDefault();
                    if (sys == null)
                    {
                        // With no stored row, a blank configuration is returned with Id 0 and port
                        // 21, the standard FTP control port.
                        return new FTPHostInfo()
                        {
                            Port = 21,
                            Id = 0,
                            Directory = "",
                            Ip = "",
                            PassWord = "",
                            UserName = ""
                        };
                    }
                    // A stored null port is reported as 21; the change is made only on the
                    // returned object and is never saved.
                    sys.Port = !sys.Port.HasValue ? 21 : sys.Port;
                    return sys;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public VersionInfo GetVersionInfo(int type)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var querys = db.VersionInfoes.Where(v => v.Type == type);
                    // Picks the row with the largest Id among rows of this type, or null when the
                    // type has none.
                    return querys.FirstOrDefault(v => v.Id == querys.Max(ve => ve.Id));
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
