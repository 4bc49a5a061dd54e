/*
 * Finished and Quit are both 0, and Changing and InspectionQuit are both 5, so each pair compares
 * equal. Rollbacking follows as 6.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Model.Enum
{
    public enum OutStorageState
    {
        Finished = 0,
        Quit = 0,
        Changing = 5,
        CkWaitingCk = 4,
        InspectionQuit = 5,
        Rollbacking
    }
}
