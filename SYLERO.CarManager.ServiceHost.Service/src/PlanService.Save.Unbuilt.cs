/*
 * Inserts a new plan and its nested child rows into the database through the context db,
 * converting each incoming model with buz and copying every generated key back onto the incoming
 * model. Each row is added and saved on its own, so a parent's database Id exists before its
 * children are converted and pointed at it. Production systems are saved first, each with its
 * inner types and their document, device or software rows. Plan groups follow, and the rows saved
 * under a group depend on the group's type. The method returns the outcome of the most recently
 * recorded save and disposes the service whether it finishes or throws.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Data.Entity;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlanService: IPlanService
    {
       /// <summary>
       /// A plan with Id 0 is treated as new and inserted together with all of its children. A plan
       /// with any other Id writes nothing and returns false. In both cases the context is disposed.
       /// </summary>
       public bool Save(PlanInfo plan)
        {
            // result starts false, which is what a plan with a non-zero Id returns. On the insert
            // path every later save overwrites it, so the returned value reflects only the last
            // save assigned to it: a plan whose last group item saves returns true even if an
            // earlier child reported no rows.
            bool result = false;
            try
            {
                if (plan.Id == 0)
                {
                    var planEntity = buz.ConverToPlan(plan);
                    db.Plans.Add(planEntity);
                    // SaveChanges returns the number of entries written, so with just the new plan
                    // pending this is 1 and result becomes true. On 0, nothing below runs and
                    // false is returned.
                    result = db.SaveChanges() > 0;
                    

                    if (result)
                    {
                        // The new plan's key is read from the saved entity once the save has
                        // succeeded, and it is then written back onto the incoming plan.
                        int planId = planEntity.Id;

                        // Writing the generated key back lets the caller see the new plan's Id,
                        // and the child rows below read it from plan.Id.
                        plan.Id = planId;

                        // Systems are saved in list order. A system whose save reports no rows
                        // keeps its incoming Id, and its inner types are skipped.
                        plan.PlatformSystemInfos.ForEach(s =>
                        {
                            PlanProductionSystem prodSystem = buz.ConverToPlanProductionSystem(s);
                            prodSystem.PlanId = plan.Id;
                            prodSystem.ProductionNo = s.No;
                            db.PlanProductionSystems.Add(prodSystem);
                            // Each SaveChanges commits only what is pending at that moment. If a
                            // later step throws, this method does nothing to remove rows committed
                            // by earlier calls.
                            result = db.SaveChanges() > 0;

                            if (result)
                            {
                                // The system key is read from the saved entity, and inner types
                                // below reference this value as their PlanSystemId.
                                int systemId = prodSystem.Id;
                                s.Id = systemId;
                                
                                // Inner types are visited only after their system row has been
                                // saved, because each needs systemId as its PlanSystemId.
                                s.PlatformSystemInerTypeInfos.ForEach(inerType =>
                                {
                                    PlanSystemInerType type = buz.CoverToPlanSystemInerType(inerType);
                                    type.PlanSystemId = systemId;
                                    db.PlanSystemInerTypes.Add(type);
                                    result = db.SaveChanges() > 0;

                                    if (result)
                                    {
                                        // typeId is the saved inner type's Id, and it becomes the
                                        // InerTypeId or InnerTypeId of every child row in the
                                        // switch below.
                                        var typeId = type.Id;
                                        inerType.Id = type.Id;

                                        // The inner type's Type selects one of three child lists
                                        // to save. Any other value saves none of them, and the
                                        // lists not selected are ignored even if they hold items.
                                        switch (inerType.Type)
                                        {
                                            case InrgroupType.DOCMENT:
                                                inerType.PlatformSystemDocmentInfos.ForEach(
                                                    pd => {
                                                        // Documents reference only the inner type through
                                                        // InerTypeId, and each is saved before the next so
                                                        // that its generated Id can be copied back to pd.
                                                        PlanSystemDocment dsm = buz.ConverToPlanSystemDocment(pd);
                                                        dsm.InerTypeId = typeId;
                                                        db.PlanSystemDocments.Add(dsm);
                                                        result = db.SaveChanges() > 0;
                                                        if (result)
                                                            pd.Id = dsm.Id;
                                                    });
                                                break;
                                            case InrgroupType.DEVICE:
                                                inerType.PlatformSystemDeviceInfos.ForEach(
                                                    pd =>
                                                    {
                                                        PlanSystemDevice dev = buz.CoverToPlanSystemDevice(pd);
                                                        // Unlike documents and software, devices carry both
                                                        // the system key and the inner type key.
                                                        dev.PlanSystemId = systemId;
                                                        dev.InnerTypeId = typeId;
                                                        db.PlanSystemDevices.Add(dev);
                                                        result = db.SaveChanges() > 0;
                                                        if (result)
                                                            pd.Id = dev.Id;
                                                    });
                                                break;
                                            case InrgroupType.SOFTWARE:
                                                inerType.PlatformSystemSoftWareInfos.ForEach(
                                                    ps =>
                                                    {
                                                        // Software rows, like documents, link only to the
                                                        // inner type and receive their own Id back after a
                                                        // successful save.
                                                        PlanSystemSoftWare soft = buz.CoverToPlanSystemSoftWare(ps);
                                                        soft.InerTypeId = typeId;
                                                        db.PlanSystemSoftWares.Add(soft);
                                                        result = db.SaveChanges() > 0;
                                                        if (result)
                                                            ps.Id = soft.Id;
                                                    });
                                                break;
                                        }

                                        // Every child above has already been saved one by one, so
                                        // nothing new is pending here. The count from this call is
                                        // not assigned to result.
                                        db.SaveChanges();
                                    }
                                });

                            }
                        });

                        // Groups are saved after every system has been processed. Nothing here
                        // checks result, so groups are inserted whatever the outcome of the system
                        // saves.
                        plan.PlanGroupInfos.ForEach(
                            g =>
                            {
                                PlanGroup group = buz.ConverToPlanGroup(g);
                                // plan.Id already holds the generated plan key written back above.
                                group.PlanId = plan.Id;
                                db.PlanGroups.Add(group);
                                // The group key is read from the entity whether or not this save
                                // succeeded.
                                result = db.SaveChanges() > 0;

                                int groupId = group.Id;
                                // groupId is captured in a local so each child closure below uses
                                // the key of the group being processed.
                                g.Id = groupId;
                                // The group's Type picks which single child list is saved. A type
                                // with no case here saves only the group row.
                                switch (g.Type)
                                {
                                    case PlatGroupType.OTHER:
                                        g.PlatformParameterInfos.ForEach(p =>
                                        {
                                            PlanParameter pr = buz.ConverToPlanParameter(p);
                                            // Parameter rows link to the group through
                                            // PlanGorupId, as software rows do. Documents and
                                            // equipment use PlanGroupId instead.
                                            pr.PlanGorupId = groupId;
                                            db.PlanParameters.Add(pr);
                                            result = db.SaveChanges() > 0;
                                            if (result)
                                                p.Id = pr.Id;
                                        });
                                        break;
                                    case PlatGroupType.SOFTWARE:
                                        g.SoftWareInfos.ForEach(
                                            p =>
                                            {
                                                PlanSoftWare soft = buz.ConverToPlanSoftWare(p);
                                                soft.PlanGorupId = groupId;
                                                db.PlanSoftWares.Add(soft);
                                                result = db.SaveChanges() > 0;
                                                if (result)
                                                    p.Id = soft.Id;
                                            });
                                        break;
                                    case PlatGroupType.DOCMENT:
                                        g.DocmentInfos.ForEach(
                                            p =>
                                            {
                                                PlanDocment doc = buz.ConverToPlanDocment(p);
                                                doc.PlanGroupId = groupId;
                                                db.PlanDocments.Add(doc);
                                                result = db.SaveChanges() > 0;
                                                if (result)
                                                    p.Id = doc.Id;
                                            });
                                        break;
                                    case PlatGroupType.EQUIPMENT:
                                        g.PlatformEquipmentInfos.ForEach(
                                            p =>
                                            {
                                                PlanEquipMent doc = buz.ConverToPlanEquipMent(p);
                                                doc.PlanGroupId = groupId;
                                                db.PlanEquipMents.Add(doc);
                                                result = db.SaveChanges() > 0;
                                                if (result)
                                                    p.Id = doc.Id;
                                            });
                                        break;
                                    case PlatGroupType.TASK:
                                        g.PlanTaskInfos.ForEach(
                                            t=>
                                            {
                                                // Tasks reference both the plan and the group, so a
                                                // task row is linked to its plan directly as well as
                                                // through its group.
                                                PlanTask ent = buz.ConvertToPlantask(t);
                                                ent.PlanId = plan.Id;
                                                ent.GroupId = groupId;

                                                db.PlanTasks.Add(ent);
                                                result = db.SaveChanges() > 0;
                                                if (result)
                                                {
                                                    t.Id = ent.Id;
                                                }

                                                // Task files are saved even when the task save
                                                // reported no rows. In that case file.PlanTaskId
                                                // takes t.Id as it arrived from the caller.
                                                t.PlanTaskFileInfos.ForEach(tf => {
                                                    PlanTaskFile file = buz.ConverToPlanTaskFile(tf);
                                                    file.PlanTaskId = t.Id;
                                                    db.PlanTaskFiles.Add(file);
                                                    result = db.SaveChanges() > 0;
                                                    if (result)
                                                    {
                                                        tf.Id = file.Id;
                                                    }
                                                });});
                                        break;
                                    case PlatGroupType.REPAIREQUIPMENT:
                                        g.RepairEquipmentInfos.ForEach(
                                            e=>
                                            {
                                                // Add returns the entity the context tracks, so
                                                // change holds the generated Id after the save. This
                                                // row takes its values only from the conversion, and
                                                // no plan or group key is set on it here.
                                                var change = db.PlanChangeEquipments.Add(buz.ConverToPlanChangeEquipment(e));
                                                result = db.SaveChanges() > 0;
                                                if (result)
                                                    e.Id = change.Id;
                                            });
                                        break;
                                    case PlatGroupType.YEARLYINSPECTION:
                                        g.YearlySpectionItemInfos.ForEach(
                                            (e) => {
                                                // GroupId is written onto the incoming item before
                                                // it is converted, so the conversion sees the group
                                                // key, and the caller's item keeps it as well.
                                                e.GroupId = groupId;
                                                var item = db.PlanYearlyInspectionItems.Add(buz.ConverToPlanYearlyInspectionItem(e));
                                                result = db.SaveChanges() > 0;
                                                if (result)
                                                    e.Id = item.Id;
                                            });
                                        break;
                                }
                             
                            });
                    }

                }
            }
            finally
            {
                // Dispose runs after a normal finish and also when any step throws. In the second
                // case the exception still propagates to the caller after disposal.
                Dispose();
            }

            // Reached only when no exception occurred. The value is false for a non-zero Id or a
            // failed plan save, and otherwise the result of the last assigned child save.
            return result;
        }
    }
}
