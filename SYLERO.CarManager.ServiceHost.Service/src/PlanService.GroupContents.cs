/*
 * Reads the rows attached to a plan from the SYLEROCarManager database and turns them into service
 * model objects, one public method per kind of content. The methods are filtered by an inner type,
 * a plan or a group id. Each method opens its own entities context, runs one LINQ query, converts
 * each row with a Conver/Cover helper of the PlanService class and collects the results in a List.
 * The list is returned only after the context has been disposed. No method shares state with
 * another, so they can be called in any order. A caller normally walks from a plan to its groups
 * and then from each group id to that group's contents.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlanService : IPlanService
    {
        /// <summary>
        /// Returns the system documents for one inner type, each built from a PlanSystemDocments
        /// row and its matching DocmentInfoes row. If no rows match, the result is an empty list.
        /// </summary>
        public IEnumerable<PlatformSystemDocmentInfo> GetPlatformSystemDocmentInfosByInerTypeId(int inerTypeId)
        {
            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    List<PlatformSystemDocmentInfo> platformSystemDocmentInfos = new List<PlatformSystemDocmentInfo>();
                    // The join is an inner join, so a plan row whose DocmentId has no
                    // DocmentInfoes row is dropped. For example, two rows with InerTypeId 3, one
                    // pointing at a missing document, yield one entry. Two rows pointing at the
                    // same document yield two entries.
                    var planSystemDocmentInfos = from pd in entities.PlanSystemDocments
                                                 join d in entities.DocmentInfoes
                                                 on pd.DocmentId equals d.Id
                                                 where pd.InerTypeId == inerTypeId
                                                 select new { pd, d };
                    if (planSystemDocmentInfos == null)
                    {
                        return null;
                    }
                    // Enumerating here runs the query while the context is still open. The results
                    // are copied into the list because the context is disposed when the using
                    // block ends, and a deferred query could not run after that.
                    foreach (var item in planSystemDocmentInfos)
                    {
                        PlatformSystemDocmentInfo platformSystemDocmentInfo = CoverToPlatformSystemDocmentInfo(item.pd, item.d);
                        platformSystemDocmentInfos.Add(platformSystemDocmentInfo);
                    }

                    return platformSystemDocmentInfos;
                }
            }
            catch
            {
                // The exception is rethrown with its original stack trace, so database and
                // conversion errors reach the caller unchanged.
                throw;
            }
        }

        /// <summary>
        /// Works the same way as the document lookup, but uses PlanSystemSoftWares and
        /// SoftWareInfoes and joins on SoftWareId.
        /// </summary>
        public IEnumerable<PlatformSystemSoftWareInfo> GetPlatformSystemSoftWareInfosByInerTypeId(int inerTypeId)
        {
            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    List<PlatformSystemSoftWareInfo> platformSystemSoftWareInfos = new List<PlatformSystemSoftWareInfo>();
                    // Plan rows without a matching SoftWareInfoes row are left out of the result
                    // by the inner join.
                    var planSystemSoftWareInfos = from pd in entities.PlanSystemSoftWares
                                                  join d in entities.SoftWareInfoes
                                                  on pd.SoftWareId equals d.Id
                                                  where pd.InerTypeId == inerTypeId
                                                  select new { pd, d };
                    if (planSystemSoftWareInfos == null)
                    {
                        return null;
                    }
                    foreach (var item in planSystemSoftWareInfos)
                    {
                        PlatformSystemSoftWareInfo platformSystemSoftWareInfo = CoverToPlatformSystemSoftWareInfo(item.pd, item.d);
                        platformSystemSoftWareInfos.Add(platformSystemSoftWareInfo);
                    }

                    return platformSystemSoftWareInfos;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Lists the groups of one plan. Each group's id is what the ByGroupId methods below
        /// expect.
        /// </summary>
        public IEnumerable<PlanGroupInfo> GetPlatformConfigGroupInfosByPlanId(int planId)
        {
            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    List<PlanGroupInfo> platformConfigGroupInfos = new List<PlanGroupInfo>();
                    // There is no join here, so the number of results equals the number of
                    // PlanGroups rows with this PlanId, in the order the database returns them.
                    var planConfigGroupInfos = from ps in entities.PlanGroups
                                               where ps.PlanId == planId
                                               select ps;
                    if (planConfigGroupInfos == null)
                    {
                        return null;
                    }
                    foreach (var item in planConfigGroupInfos)
                    {
                        PlanGroupInfo platformConfigGroupInfo = ConverToPlatformConfigGroupInfo(item);
                        platformConfigGroupInfos.Add(platformConfigGroupInfo);
                    }

                    return platformConfigGroupInfos;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the equipment rows of a group, converted one to one without extra lookups.
        /// </summary>
        public IEnumerable<PlatformEquipmentInfo> GetPlatformEquipmentInfosByGroupId(int groupId)
        {
            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    List<PlatformEquipmentInfo> platformEquipmentInfos = new List<PlatformEquipmentInfo>();
                    var planEquipmentInfos = from ps in entities.PlanEquipMents
                                             where ps.PlanGroupId == groupId
                                             select ps;
                    if (planEquipmentInfos == null)
                    {
                        return null;
                    }
                    foreach (var item in planEquipmentInfos)
                    {
                        PlatformEquipmentInfo platformEquipmentInfo = ConverToPlatformEquipmentInfo(item);
                        platformEquipmentInfos.Add(platformEquipmentInfo);
                    }

                    return platformEquipmentInfos;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike the system document query, this method fetches each document separately instead
        /// of joining. Because of that, a plan row is kept even when its document is missing.
        /// </summary>
        public IEnumerable<PlatformDocmentInfo> GetPlatformDocmentInfosByGroupId(int groupId)
        {
            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    List<PlatformDocmentInfo> platformDocmentInfos = new List<PlatformDocmentInfo>();
                    var planDocmentInfos = from ps in entities.PlanDocments
                                           where ps.PlanGroupId == groupId
                                           select ps;
                    if (planDocmentInfos == null)
                    {
                        return null;
                    }
                    // The loop variable is typed as PlanDocment, the entity type, so the converter
                    // receives the tracked row itself.
                    foreach (PlanDocment item in planDocmentInfos)
                    {
                        // This runs one extra lookup per plan row. If no document has that id,
                        // docmentInfo is null and is still passed on. For example, a group with
                        // three rows, one referencing a missing id, yields three entries, and the
                        // third is built with a null document.
                        DocmentInfo docmentInfo = entities.DocmentInfoes.FirstOrDefault(d => d.Id == item.DocmentId);
                        PlatformDocmentInfo platformDocmentInfo = ConverToPlatformDocmentInfo(item,docmentInfo);
                        platformDocmentInfos.Add(platformDocmentInfo);
                    }

                    return platformDocmentInfos;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns a group's software, with each entry built from its PlanSoftWares row, the
        /// SoftWareInfoes row it references and the list of software types. Here the group filter
        /// column is PlanGorupId, not PlanGroupId.
        /// </summary>
        public IEnumerable<PlatformSoftWareInfo> GetPlatformSoftWareInfosByGroupId(int groupId)
        {
            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    List<PlatformSoftWareInfo> platformSoftWareInfos = new List<PlatformSoftWareInfo>();
                    var planSoftWareInfos = from ps in entities.PlanSoftWares
                                            where ps.PlanGorupId == groupId
                                            select ps;
                    if (planSoftWareInfos == null)
                    {
                        return null;
                    }
                    // All software types are loaded into memory once, before the loop. Every
                    // conversion then looks up types in this list instead of querying the database
                    // for each row.
                    var listSoftWareType = entities.SoftWareTypes.ToList();
                    foreach (var item in planSoftWareInfos)
                    {
                        // A missing software id gives a null softWareInfo. The plan row is still
                        // converted and added, as in the document method.
                        SoftWareInfo softWareInfo = entities.SoftWareInfoes.FirstOrDefault(s => s.Id == item.SoftWareId);
                        PlatformSoftWareInfo platformSoftWareInfo = ConverToPlatformSoftWareInfo(item, softWareInfo, listSoftWareType);
                        platformSoftWareInfos.Add(platformSoftWareInfo);
                    }

                    return platformSoftWareInfos;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the parameter rows of a group, filtered on PlanGorupId and converted one to one.
        /// </summary>
        public IEnumerable<PlatformParameterInfo> GetPlatformParameterInfosByGroupId(int groupId)
        {
            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    List<PlatformParameterInfo> platformParameterInfos = new List<PlatformParameterInfo>();
                    var planParameterInfos = from ps in entities.PlanParameters
                                             where ps.PlanGorupId == groupId
                                             select ps;
                    if (planParameterInfos == null)
                    {
                        return null;
                    }
                    foreach (var item in planParameterInfos)
                    {
                        PlatformParameterInfo platformParameterInfo = ConverToPlatformParameterInfo(item);
                        platformParameterInfos.Add(platformParameterInfo);
                    }

                    return platformParameterInfos;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the equipment changes recorded for a group, matched on the GroupId column of
        /// PlanChangeEquipments. An unknown group id gives an empty list.
        /// </summary>
        public IEnumerable<RepairEquipmentInfo> GetRepairEquipmentInfosByGrouId(int groupId)
        {
            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    List<RepairEquipmentInfo> repairPlatformEquipmentInfos = new List<RepairEquipmentInfo>();
                    var planChangeEquipments = from ps in entities.PlanChangeEquipments
                                               where ps.GroupId == groupId
                                               select ps;
                    if (planChangeEquipments == null)
                    {
                        return null;
                    }

                    // Each PlanChangeEquipment row becomes exactly one RepairEquipmentInfo, in
                    // query order, with no related rows looked up.
                    foreach (PlanChangeEquipment item in planChangeEquipments)
                    {
                        RepairEquipmentInfo repairPlatformEquipmentInfo = ConverToRepairEquipmentInfo(item);
                        repairPlatformEquipmentInfos.Add(repairPlatformEquipmentInfo);
                    }

                    return repairPlatformEquipmentInfos;
                }

            }
            catch
            {
                throw;
            }
        }
    }
}
