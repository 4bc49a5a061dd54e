/*
 * Defines four named statuses numbered 0 to 3 in declaration order, so reordering the members
 * changes their values.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public enum ProductionStatus
    {
        节点计划已暂存未提交,
        首件节点已审核驳回,
        首件节点已暂存未提交,
        首件节点已审核通过
    }
}
