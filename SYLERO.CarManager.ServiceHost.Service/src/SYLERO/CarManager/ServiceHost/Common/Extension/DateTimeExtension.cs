/*
 * Day-boundary helpers. ToStartDateTime drops the time of day, and ToEndDateTime takes the next
 * midnight minus one second, so 14:30 on any day gives 23:59:59 of that same day.
 */
using System;

namespace SYLERO.CarManager.ServiceHost.Common.Extension
{
    public static class DateTimeExtension
    {
        /// <summary>
        /// 当天的开始时刻 00:00:00
        /// </summary>
        public static DateTime ToStartDateTime(this DateTime date)
        {
            return date.Date;
        }

        /// <summary>
        /// 当天的最后时刻 23:59:59
        /// </summary>
        public static DateTime ToEndDateTime(this DateTime date)
        {
            return date.Date.AddDays(1).AddSeconds(-1);
        }
    }
}
