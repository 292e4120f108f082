/*
 * Converts between second-based timestamps counted from 1970 and DateTime values, and formats a
 * duration as a day count.
 */
using System;
using UnityEngine;

public class TimeUtils
{
    //时间戳，1970至今走过的秒数
    public static long GetTimeStamp() {

        return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
    }

    public static DateTime StampToDateTime(long timeStamp)
    {
        DateTime dateTimeStart = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
        // Converts seconds to ticks at 10,000,000 per second; both branches add that offset to the
        // local-time 1970 start.
        long lTime = timeStamp * 10000000;
        if (timeStamp > 0)
        {
            return dateTimeStart.Add(new TimeSpan(lTime));
        }
        return dateTimeStart.Subtract(new TimeSpan(-lTime));
    }

    public static long DateTimeToStamp(DateTime time)
    {
        DateTime dateTimeStart = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
        return (long)(time - dateTimeStart).TotalSeconds;
    }

    public static string StampToString(long timeStamp)
    {
        // Rounds up to whole days, so 90000 seconds gives 2 followed by the day character.
        return Mathf.Ceil(timeStamp / 86400f).ToString() + "天";
    }
}
