/*
 * Adds or updates one plan system type row, keyed by Id, in a context the caller supplies. Nothing
 * is saved here: the caller's SaveChanges commits the insert or the copied fields.
 */
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlanService : IPlanService
    {
        /// <summary>
        /// 保存计划系统类型：Id 已存在时修改该行（其下的文档、设备、软件仍挂在它上面），否则新增
        /// </summary>
        private void SavePlanSystemInerType(SYLEROCarManagerEntities db, PlanSystemInerType inerType)
        {
            // Any Id with no matching row, whatever its value, sends the passed object itself down
            // the insert branch.
            var old = db.PlanSystemInerTypes.FirstOrDefault(t => t.Id == inerType.Id);
            if (old == null)
            {
                db.PlanSystemInerTypes.Add(inerType);
            }
            else
            {
                old.PlanId = inerType.PlanId;
                old.PlanSystemId = inerType.PlanSystemId;
                old.Type = inerType.Type;
                old.TypeName = inerType.TypeName;
                old.Extend = inerType.Extend;
                old.ExtendEx = inerType.ExtendEx;
            }
        }
    }
}
