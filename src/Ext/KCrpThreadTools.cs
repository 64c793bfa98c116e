/*
 * Turns the capture configuration into flat schedule items, one per date, effective time and room,
 * with times normalised to "HH:mm". It also computes the aligned scan times used by the scheduler
 * thread.
 */
using System;
using System.Collections.Generic;
using Us.Core.FrameWork.Utils;
using Us.Standard.UsTools;

namespace Us.Standard.Ext
{
    public class KCrpThreadTools
    {
        /// <summary>
        /// 配置文件格式化后以文件保存，方便排查问题
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public static List<HC_Schedule_Item> ParseConfig(KNCrp_Config config)
        {
            // A null config or one with no tasks gives an empty list, and nothing is saved to
            // file.
            if (config == null || config.times == null || config.times.Count == 0)
                return new List<HC_Schedule_Item>();

            var result = new List<HC_Schedule_Item>();

            foreach (var task in config.times)
            {
                // Tasks lacking times, dates or rooms add nothing.
                if (task.time == null || task.time.Count == 0) continue;

                if (task.date == null || task.date.Count == 0)
                {
                    continue;
                }

                if (task.room == null || task.room.Count == 0)
                {
                    continue;
                }

                foreach (var room in task.room)
                {
                    if (string.IsNullOrEmpty(room.roomId))
                        continue;

                    // 获取实际有效的时间列表（经过 tid 映射）
                    var effectiveTimes = GetEffectiveTimes(task.time, room.tid);

                    foreach (var date in task.date)
                    {
                        if (string.IsNullOrEmpty(date)) continue;

                        foreach (var time in effectiveTimes)
                        {
                            var formattedTime = FormatTime(time);
                            if (string.IsNullOrEmpty(formattedTime))
                                continue;


                            // Example: 2 dates, times ["8", "1420"] and one room give 4 items,
                            // 08:00 and 14:20 on each date.
                            result.Add(new HC_Schedule_Item
                            {
                                Date = date.Trim(),
                                Time = formattedTime,
                                RoomId = room.roomId.Trim(),
                            });
                        }
                    }
                }
            }

            // The list is written to /usconfig/_scheduleList.json on every parse.
            UsKConfigTools.UsK_SaveConfig(result, "/usconfig/_scheduleList.json");

            return result;
        }

        /// <summary>
        /// 根据 tid 列表获取对应的时间
        /// </summary>
        public static List<string> GetEffectiveTimes(List<string> timeList, List<int> tid)
        {
            // Returns the same list instance given, not a copy.
            if (tid == null || tid.Count == 0)
                return timeList;  // 没有指定 tid，使用全部时间

            var result = new List<string>();
            foreach (var index in tid)
            {
                // Indexes outside the list are skipped. With 3 times and tid [0, 5], only the
                // first time is used.
                if (index >= 0 && index < timeList.Count)
                    result.Add(timeList[index]);
            }
            return result;
        }

        /// <summary>
        /// 将原始时间字符串格式化为 "14:20" 格式
        /// </summary>
        public static string FormatTime(string rawTime)
        {
            if (string.IsNullOrEmpty(rawTime))
                return null;

            rawTime = rawTime.Trim();

            // 尝试解析为数字
            if (!int.TryParse(rawTime, out int num))
                return null;

            int hour, minute;

            // "8" becomes 08:00 and "930" becomes 09:30. "2460" fails the range check, as does
            // "-5" (hour -5).
            if (rawTime.Length <= 2)
            {
                // 1-2位数字，表示小时
                hour = num;
                minute = 0;
            }
            else if (rawTime.Length == 3 || rawTime.Length == 4)
            {
                // 3-4位数字，前两位是小时，后两位是分钟
                hour = num / 100;
                minute = num % 100;
            }
            else
            {
                return null;
            }

            // 校验范围
            if (hour < 0 || hour > 23 || minute < 0 || minute > 59)
                return null;

            // Zero-padded, so values compare equal to DateTime.ToString("HH:mm") in
            // ScanAndTrigger.
            return $"{hour:D2}:{minute:D2}";
        }


        /// <summary>
        /// 获取下一个对齐的整点时间（仅支持 10-60 的因子）
        /// </summary>
        public static DateTime GetNextAlignedTime(DateTime now,int intervalSeconds)
        {
            // 当天零点
            var startOfDay = now.Date;
            
            // 当前秒数
            var seconds = (now - startOfDay).TotalSeconds;


            // 计算下一个对齐点
            var nextIndex = (long)Math.Floor(seconds / intervalSeconds) + 1;
            // Example: at 10:15:42 (36942 s) with 30, floor gives 1231, the next index is 1232, so
            // 36960 s, which is 10:16:00. An exact boundary moves on to the following one, and
            // AddSeconds rolls past midnight into the next day.
            var nextSeconds = nextIndex * intervalSeconds;

            return startOfDay.AddSeconds(nextSeconds);
        }

    }
}
