/*
 * Date helpers for month, year and week boundaries, Chinese weekday names, Unix seconds and
 * splitting a date range into weeks. Weeks run Monday to Sunday throughout: GetFirstDayOfWeek and
 * GetLastDayOfWeek map a date to its Monday and Sunday, GetWeekInfoList uses GetLastDayOfWeek to
 * close a leading partial week, and GetWeekIndex counts Mondays from the first of the month, with
 * GetWeekIndexName turning that count into a numeral. The parameterless overloads pass
 * DateTime.Now to the overloads that take a date.
 */
using System;
using System.Collections.Generic;

namespace Ixleren.App.Utility
{
    /// <summary>
    /// DateTime类型辅助方法
    /// </summary>
    public class DateTimeHelper
    {
        /// <summary>
        /// 得到给定月的最后一天
        /// </summary>
        /// <param name="dt">给定月</param>
        /// <returns>最后一天</returns>
        public static DateTime GetLastDayOfMonth(DateTime dt)
        {
            // DaysInMonth accounts for leap years, so any date in February of a leap year gives
            // the 29th; the time of day is dropped.
            return new DateTime(dt.Year, dt.Month, DateTime.DaysInMonth(dt.Year, dt.Month));
        }
        /// <summary>
        /// 得到当前月的最后一天
        /// </summary>
        /// <returns>最后一天</returns>
        public static DateTime GetLastDayOfMonth()
        {
            return GetLastDayOfMonth(DateTime.Now);
        }
        /// <summary>
        /// 得到给定月的第一天
        /// </summary>
        /// <param name="dt">给定月</param>
        /// <returns>本月第一天</returns>
        public static DateTime GetFirstDayOfMonth(DateTime dt)
        {
            // Only year and month are kept, so the result is at midnight.
            return new DateTime(dt.Year, dt.Month, 1);
        }

        /// <summary>
        /// 得到某个年份的第一天
        /// </summary>
        /// <param name="year"></param>
        public static DateTime GetFirstDayOfYear(int year)
        {
            // Throws ArgumentOutOfRangeException for a year outside 1 to 9999, as the DateTime
            // constructor does.
            return new DateTime(year, 1, 1);
        }
        /// <summary>
        /// 得到某个年份的第一天
        /// </summary>
        /// <param name="dt"></param>
        public static DateTime GetFirstDayOfYear(DateTime dt)
        {
            return new DateTime(dt.Year,1,1);
        }
        /// <summary>
        /// 得到某个年份的最后一天
        /// </summary>
        /// <param name="dt"></param>
        public static DateTime GetLastDayOfYear(DateTime dt)
        {
            // Always December 31, since that month's length never varies.
            return new DateTime(dt.Year, 12, 31);
        }
        /// <summary>
        /// 得到某个年份的最后一天
        /// </summary>
        /// <param name="year"></param>
        public static DateTime GetLastDayOfYear(int year)
        {
            return new DateTime(year, 12, 31);
        }
        /// <summary>
        /// 获取本月第一天
        /// </summary>
        /// <returns></returns>
        public static DateTime GetFirstDayOfMonth()
        {
            return GetFirstDayOfMonth(DateTime.Now);
        }
        /// <summary>
        /// 得到当前周的星期一
        /// </summary>
        /// <returns></returns>
        public static DateTime GetFirstDayOfWeek()
        {
            return GetFirstDayOfWeek(DateTime.Now);
        }
        /// <summary>
        /// 得到指定日期所在周的星期一
        /// </summary>
        /// <param name="dt">指定日期</param>
        /// <returns>指定日期所在周的星期一</returns>
        public static DateTime GetFirstDayOfWeek(DateTime dt)
        {
            // Steps back to Monday, treating Sunday as the last day of the week: a Thursday goes
            // back 3 days, a Sunday 6, and a Monday falls through to the else branch unchanged.
            // .Date drops the time of day in every branch.
            if (dt.DayOfWeek == DayOfWeek.Tuesday)
            {
                return dt.Date.AddDays(-1);
            }
            else if (dt.DayOfWeek == DayOfWeek.Wednesday)
            {
                return dt.Date.AddDays(-2);
            }
            else if (dt.DayOfWeek == DayOfWeek.Thursday)
            {
                return dt.Date.AddDays(-3);
            }
            else if (dt.DayOfWeek == DayOfWeek.Friday)
            {
                return dt.Date.AddDays(-4);
            }
            else if (dt.DayOfWeek == DayOfWeek.Saturday)
            {
                return dt.Date.AddDays(-5);
            }
            else if (dt.DayOfWeek == DayOfWeek.Sunday)
            {
                return dt.Date.AddDays(-6);
            }
            else
            {
                return dt.Date;
            }
        }
        /// <summary>
        /// 得到当前周的星期天
        /// </summary>
        /// <returns></returns>
        public static DateTime GetLastDayOfWeek()
        {
            return GetLastDayOfWeek(DateTime.Now);
        }
        /// <summary>
        /// 得到指定日期所在周的星期天
        /// </summary>
        /// <param name="dt">指定日期</param>
        /// <returns>指定日期所在周的星期天</returns>
        public static DateTime GetLastDayOfWeek(DateTime dt)
        {
            // Mirror of GetFirstDayOfWeek moving forward to Sunday: a Monday adds 6 days and a
            // Sunday returns its own date.
            if (dt.DayOfWeek == DayOfWeek.Monday)
            {
                return dt.Date.AddDays(6);
            }
            else if (dt.DayOfWeek == DayOfWeek.Tuesday)
            {
                return dt.Date.AddDays(5);
            }
            else if (dt.DayOfWeek == DayOfWeek.Wednesday)
            {
                return dt.Date.AddDays(4);
            }
            else if (dt.DayOfWeek == DayOfWeek.Thursday)
            {
                return dt.Date.AddDays(3);
            }
            else if (dt.DayOfWeek == DayOfWeek.Friday)
            {
                return dt.Date.AddDays(2);
            }
            else if (dt.DayOfWeek == DayOfWeek.Saturday)
            {
                return dt.Date.AddDays(1);
            }
            else
            {
                return dt.Date;
            }
        }
        /// <summary>
        /// 字符串到DateTime类型转换
        /// </summary>
        /// <param name="datetimeText">要进行转换的字符串</param>
        /// <returns>转换后的结果</returns>
        public static DateTime? StringToDateTime(string datetimeText)
        {
            // Null, empty or unparsable text gives null instead of throwing; TryParse follows the
            // current culture, so the day and month order of text like "03/04/2024" depends on the
            // thread's settings.
            if (string.IsNullOrEmpty(datetimeText))
                return null;
            DateTime result;
            bool parsed = DateTime.TryParse(datetimeText, out result);
            if (!parsed)
                return null;
            return result;
        }
        /// <summary>
        /// 得到周的简称
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string GetWeekDayShortText(DateTime dt)
        {
            var weekDay = dt.DayOfWeek;
            // Sunday is the only value left for the else branch, since the six other DayOfWeek
            // values are tested first.
            if (weekDay == DayOfWeek.Monday)
                return "一";
            else if (weekDay == DayOfWeek.Tuesday)
                return "二";
            else if (weekDay == DayOfWeek.Wednesday)
                return "三";
            else if (weekDay == DayOfWeek.Thursday)
                return "四";
            else if (weekDay == DayOfWeek.Friday)
                return "五";
            else if (weekDay == DayOfWeek.Saturday)
                return "六";
            else
            {
                return "日";
            }
        }
        /// <summary>
        /// 得到周的长文本,例如 星期一
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string GetWeekDayText(DateTime dt)
        {
            var weekDay = dt.DayOfWeek;
            if (weekDay == DayOfWeek.Monday)
                return "星期一";
            else if (weekDay == DayOfWeek.Tuesday)
                return "星期二";
            else if (weekDay == DayOfWeek.Wednesday)
                return "星期三";
            else if (weekDay == DayOfWeek.Thursday)
                return "星期四";
            else if (weekDay == DayOfWeek.Friday)
                return "星期五";
            else if (weekDay == DayOfWeek.Saturday)
                return "星期六";
            else
            {
                return "星期日";
            }
        }
        //获得当前时间的Unix时间标识
        public static int GetCurrentSeconds()
        {
            // Subtracts the Unix epoch from the current UTC time; Convert.ToInt32 rounds the
            // fractional seconds to the nearest whole second and throws OverflowException once the
            // count passes int.MaxValue.
            TimeSpan ts = DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1);
            return Convert.ToInt32(ts.TotalSeconds);
        }

        /// <summary>
        /// Splits dtStart to dtEnd into Monday-to-Sunday weeks with Index counting from 0; the
        /// first and last entries may be shorter than seven days.
        /// </summary>
        public static List<WeekInfo> GetWeekInfoList(DateTime dtStart,DateTime dtEnd)
        {
            var weekInfos = new List<WeekInfo>();
            int index = 0;
            //不完整周
            if (dtStart.DayOfWeek != DayOfWeek.Monday) {
                // A start that is not a Monday opens a partial week ending on its Sunday, or on
                // dtEnd if that comes first.
                var weekInfo = new WeekInfo();
                weekInfo.Index = 0;
                weekInfo.StartDate = dtStart;
                weekInfo.EndDate = DateTimeHelper.GetLastDayOfWeek(dtStart);
                if (weekInfo.EndDate > dtEnd)
                    weekInfo.EndDate = dtEnd;
                weekInfos.Add(weekInfo);
                // Moves the start to the day after that week, a Monday, so the loop below opens
                // its first entry at once.
                dtStart = weekInfo.EndDate.AddDays(1);
                index++;
            }

            WeekInfo weekInfoFocus = null;
            //完整周
            for (DateTime dtFocus = dtStart; dtFocus <= dtEnd; dtFocus = dtFocus.AddDays(1))
            {
                
                // Each Monday in range opens a new entry; other days only advance the loop.
                if (dtFocus.DayOfWeek == DayOfWeek.Monday)
                {
                    weekInfoFocus = new WeekInfo();
                    weekInfoFocus.Index = index;
                    weekInfoFocus.StartDate = dtFocus;
                    // AddDays(7) > dtEnd holds when dtEnd falls on or before this week's Sunday,
                    // so the week is cut at dtEnd. Example: from a Wednesday to the Tuesday 13
                    // days later, the entries are Wednesday to Sunday, Monday to Sunday, then
                    // Monday to Tuesday.
                    if (dtFocus.AddDays(7) > dtEnd)
                    {
                        weekInfoFocus.EndDate = dtEnd;
                    }
                    else {
                        weekInfoFocus.EndDate = dtFocus.AddDays(6);
                    }

                    
                    weekInfos.Add(weekInfoFocus);

                    index++;
                }

            }

            return weekInfos;
        }

        /// <summary>
        /// 获取给定月份中的指定日期是该月的第几周
        /// 根据实际需求进行调整
        /// </summary>
        /// <param name="fullWeek">如果起始周不是完整周，忽略起始不完整周</param>
        public static int GetWeekIndex(DateTime dtDate, bool fullWeek=true)
        { 
            //得到起始日期
            DateTime dtStart=DateTimeHelper.GetFirstDayOfMonth(dtDate);

            //计算
            //看一周中星期一出现的次数
            int weekIndex = -1;
            // Counts the Mondays from the first of the month through dtDate, starting at -1 so the
            // first Monday is week 0. Example: in a month starting on a Wednesday, the 10th, a
            // Friday, passes only the 6th and gives 0. Days before the first Monday leave -1, and
            // with fullWeek true the method then recurses on the last day of the previous month,
            // counting them in that month's last week.
            for (DateTime dtFocus = dtStart; dtFocus <= dtDate; dtFocus = dtFocus.AddDays(1))
            {
                if (dtFocus.DayOfWeek == DayOfWeek.Monday)
                    weekIndex++;
            }
            //忽略的起始不完整周属于上月的最后一周
            if (weekIndex < 0 && fullWeek)
                return GetWeekIndex(dtStart.AddDays(-1), fullWeek);

            // With fullWeek false, a month not starting on Monday counts its leading partial week
            // as week 0, so every index shifts up one: the 10th above becomes 1 and the 1st
            // becomes 0.
            if (!fullWeek)
            {
                //如果起始日期不是星期一,需要对结果进行调整
                if (dtStart.DayOfWeek != DayOfWeek.Monday)
                    weekIndex++;
            }
            return weekIndex;
            
        }

        /// <summary>
        /// 获取给定日期是所在月份的第几周(中文)
        /// </summary>
        /// <param name="fullWeek"></param>
        /// <returns></returns>
        public static string GetWeekIndexName(DateTime dtDate, bool fullWeek = true)
        {
            int index = GetWeekIndex(dtDate, fullWeek);
            // Maps index 0 to 6 onto Chinese numerals, using 日 for 6 as the weekday names do; any
            // other index throws.
            if (index == 0) 
                return "一";
            else  if (index == 1)
                return "二";
            else  if (index == 2)
                return "三";
            else if (index == 3)
                return "四";
            else  if (index == 4)
                return "五";
            else if (index == 5)
                return "六";
            else if (index == 6)
                return "日";
            else  
                throw new Exception("周计算错误！");
        }

        /// <summary>
        /// One entry of GetWeekInfoList: zero-based Index plus inclusive StartDate and EndDate.
        /// </summary>
        public class WeekInfo {

            /// <summary>
            /// 周索引
            /// </summary>
            public int Index { get; set; }

            /// <summary>
            /// 当前周内指定的起始时间
            /// </summary>
            public DateTime StartDate { get; set; }

            /// <summary>
            /// 当前周内指定的结束时间
            /// </summary>
            public  DateTime EndDate { get; set; }
         
        }
    }
}
