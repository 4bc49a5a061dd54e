/*
 * Contract for attachment records: add one, modify one, delete a list, and query by a FkeyId
 * together with either an int master table key or a master table name; each write returns an int.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IAttachmentService
    {
        int AddFiles(AttachmentInfo arg);
        int Delete(List<AttachmentInfo> args);
        int Modify(AttachmentInfo arg);
        List<AttachmentInfo> QueryAttachmentInfos(int MasterTableKey, string FkeyId);
        List<AttachmentInfo> QueryAttachmentInfos(string MasterTable, string FkeyId);
    }
}
