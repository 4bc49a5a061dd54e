/*
 * Declares an interface without members, so implementing it requires no members and adds no
 * obligations.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IProductionReceiptFilesService
    {
    }
}
