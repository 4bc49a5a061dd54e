/*
 * Records one equipment change within a repair order: the Operation and EquipemtType kinds, the
 * staff involved, and the old and new model, name, number, brand and serial number side by side.
 * Optional ids point to the affected object, inner type, group, plan task and platform system.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class RepairEquipmentInfo
    {
        public OperationType Operation { get; set; }
        public int RepairOrderId { get; set; }
        public int StaffId { get; set; }
        public EquipemtType Type { get; set; }
        public int? ObjId { get; set; }
        public int Id { get; set; }
        public int? InerTypeId { get; set; }
        public int? GroupId { get; set; }
        public int? FK_Id { get; set; }
        public int? PlanTaskId { get; set; }
        /// <summary>
        /// ObjId and NewObjId are both nullable, so either side of the old/new pair may be absent.
        /// </summary>
        public int? NewObjId { get; set; }
        public int? PlatSystemId { get; set; }
        public int NewSerialNumber { get; set; }
        public int OldSerialNumber { get; set; }
        public string MainParameter { get; set; }
        public string NewModel { get; set; }
        public string NewName { get; set; }
        public string NewNo { get; set; }
        public string OldModel { get; set; }
        public string OldeName { get; set; }
        public string OldeNo { get; set; }
        public string OldBrand { get; set; }
        public string NewBrand { get; set; }
    }
}
