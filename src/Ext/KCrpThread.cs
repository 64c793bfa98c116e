/*
 * Runs a timed room-capture pipeline on five background threads that share static queues and
 * signals. SetRoomInfo clears pending data, stops any running threads, resizes the capture limit
 * and, only when server_is_run is 1, rebuilds the schedule, optionally queues an immediate run,
 * and starts the threads again. The schedule thread wakes on aligned ticks, matches schedule items
 * to the current date and minute, puts room ids into waitroomidlist and signals the capture
 * thread. The capture thread drains that dictionary, running KSceenShotInV2 under
 * _FfmpegSemaphore. AddToCount and the upload methods feed the count and upload threads, and a
 * fifth thread runs a daily file cleanup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Us.Core.FrameWork;
using Us.Core.FrameWork.Utils;
using Us.Standard.UsTools;

namespace Us.Standard.Ext
{

    public class KCrpThread
    {
        /// <summary>
        /// GetNextAlignedTime reads this on every tick. With 30, scans fall at :00 and :30 of each
        /// minute, and a change takes effect from the next computed tick.
        /// </summary>
        public static int ScanIntervalSeconds = 30;  // 扫描间隔，默认 30 秒
        /// <summary>
        /// Keyed by room id, so a room is pending at most once. ScanAndTrigger and StartRunOnce add
        /// to it, and the capture thread removes entries as it starts them.
        /// </summary>
        public static Dictionary<string, HC_Run_RoomInfo> waitroomidlist = new Dictionary<string, HC_Run_RoomInfo>();

        /// <summary>
        /// Replaced as a whole by SetRoomInfo. ScanAndTrigger reads it only as a snapshot taken
        /// under _configLock.
        /// </summary>
        private static List<HC_Schedule_Item> _scheduleList = new List<HC_Schedule_Item>();
        /// <summary>
        /// Holds "date|time|roomId" keys that have already fired. In this class it is emptied only
        /// by ThreadsDataClear.
        /// </summary>
        private static HashSet<string> _triggeredSet = new HashSet<string>();  // 已触发的任务集合
        private static readonly object _configLock = new object();
        private static readonly object _waitListLock = new object();

        /// <summary>
        /// Volatile so every loop sees the stop written by StopThreads from another thread.
        /// </summary>
        private static volatile bool _isRunning = false;

        private static Thread _scheduleThread;
        /// <summary>
        /// Wakes the capture thread. StartRunOnce, ScanAndTrigger and StopThreads set it.
        /// </summary>
        private static AutoResetEvent _autoReset = new AutoResetEvent(false);

        /// <summary>
        /// Count jobs waiting for KNCrp_Thread_UserCountGet. Entries are added only through
        /// AddToCount, which first claims the key in waitcountkey.
        /// </summary>
        public static ConcurrentQueue<KCrpEntity_Response> waitcountlist = new ConcurrentQueue<KCrpEntity_Response>();

        private static Thread _executeThread;
        /// <summary>
        /// A manual-reset event stays set until the count thread resets it after draining, so
        /// repeated AddToCount calls while it works are not lost.
        /// </summary>
        private static ManualResetEvent _countSignal = new ManualResetEvent(false);

        /// <summary>
        /// Keys of count jobs that are queued or running. AddToCount uses it to drop duplicates,
        /// and ScanAndTrigger also checks room ids against it.
        /// </summary>
        public static ConcurrentDictionary<string, string> waitcountkey = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Limits concurrent capture tasks. SetFfmpegMaxConcurrency replaces it when the
        /// configuration is set.
        /// </summary>
        private static SemaphoreSlim _FfmpegSemaphore = new SemaphoreSlim(10);  // 最大并发为 10
        private static readonly object _semaphoreLock = new object();     // 保护信号量操作

        private static Thread _uploadThread;
        private static Thread _deleteThread;
        private static Thread _countThread;

        /// <summary>
        /// Created in StartThreads from GetWorkCount and bounds concurrent count jobs.
        /// </summary>
        private static SemaphoreSlim _countSemaphore;

        /// <summary>
        /// Changed only with Interlocked by count tasks. The count thread polls it on shutdown to
        /// wait for jobs still running.
        /// </summary>
        private static int _countRunningCount = 0; // 使用原子操作

        public static void SetRoomInfo(KNCrp_Config config)
        {
            // Pending rooms, trigger history and count jobs are emptied first. The upload queue is
            // not touched here.
            ThreadsDataClear();

            // 停止现有线程（如果正在运行）
            StopThreads();
            // Resized even when the server is switched off. A work_count below 1 leaves the
            // previous semaphore in place.
            SetFfmpegMaxConcurrency(config.work_count);


            KScsRunTools.KSceenShot_Log($"配置信息设置:server_is_run={config.server_is_run}");
            // Any value other than 1 returns with the data cleared and no threads running.
            if (config.server_is_run != 1)
            {
                return;
            }
            
            // 更新配置
            lock (_configLock)
            {
                // ParseConfig also writes the parsed list to a JSON file.
                _scheduleList = KCrpThreadTools.ParseConfig(config);
            }


            // Runs before StartThreads. The AutoResetEvent stays signalled until a waiter consumes
            // it, so the new capture thread still picks up this batch when it starts.
            StartRunOnce(config);

            // 启动新线程
            StartThreads();
        }

        /// <summary>
        /// Takes each lock in turn, so the schedule and wait data are never cleared while another
        /// thread holds them mid-update.
        /// </summary>
        public static void ThreadsDataClear()
        {
            lock(_configLock)
            {
                _scheduleList.Clear();
                _triggeredSet.Clear();
            }

            lock(_waitListLock)
            {
                waitroomidlist.Clear();
            }
            waitcountlist.Clear();
            waitcountkey.Clear();
        }

        /// <summary>
        /// 根据配置还是开启一次截图
        /// </summary>
        /// <param name="config"></param>
        public static void StartRunOnce(KNCrp_Config config)
        {
            // The immediate run happens only when is_start_run_once is exactly 1.
            if(config.is_start_run_once != 1)
                return;

            if (config.times == null || config.times.Count == 0)
            {
                return;
            }

            foreach (var task in config.times)
            {
                var roomInfo = task.room;
                if (roomInfo == null || roomInfo.Count == 0) continue;

                
                foreach(var item in roomInfo)
                {
                    if (string.IsNullOrEmpty(item.roomId))
                        continue;

                    // Rooms listed under several tasks are added once. They carry the time "00:00"
                    // rather than a schedule slot.
                    if (!waitroomidlist.ContainsKey(item.roomId))
                    {
                        waitroomidlist.Add(item.roomId, new HC_Run_RoomInfo()
                        {
                            roomId = item.roomId,
                            time = "00:00",
                        });
                    }
                }
            }
            // Signals even when no room was added. The capture thread then finds the dictionary
            // empty and returns to waiting.
            _autoReset.Set();

        }

        /// <summary>
        /// 启动工作线程
        /// </summary>
        private static void StartThreads()
        {
            // Set before any thread starts so the new loops do not exit on their first check.
            _isRunning = true;

            _scheduleThread = new Thread(KNCrp_Thread_Schedule)
            {
                IsBackground = true,
                Name = nameof(KNCrp_Thread_Schedule)
            };
            _scheduleThread.Start();

            _executeThread = new Thread(KNCrp_Thread_FFmpeg)
            {
                IsBackground = true,
                Name = nameof(KNCrp_Thread_FFmpeg)
            };
            _executeThread.Start();


            _uploadThread = new Thread(KNCrp_Thread_UploadResult)
            {
                IsBackground = true,
                Name = nameof(KNCrp_Thread_UploadResult)
            };
            _uploadThread.Start();


            _deleteThread = new Thread(KNCrp_Thread_DeleteImages)
            {
                IsBackground = true,
                Name = nameof(KNCrp_Thread_DeleteImages)
            };
            _deleteThread.Start();


            // The count limit comes from KCrpConfigTools._crp2config, not from the config passed
            // to SetRoomInfo.
            var count = GetWorkCount();
            // Initial and maximum counts are equal, so releases can never raise the limit above
            // the work count.
            _countSemaphore = new SemaphoreSlim(count, count);
            _countRunningCount = 0;
            _countThread = new Thread(KNCrp_Thread_UserCountGet)
            {
                IsBackground = true,
                Name = nameof(KNCrp_Thread_UserCountGet)
            };
            _countThread.Start();
        }

        /// <summary>
        /// 停止工作线程
        /// </summary>
        private static void StopThreads()
        {
            // The flag is cleared before the events are set, so each woken thread sees the stop
            // and leaves its loop.
            _isRunning = false;

            // 唤醒"一键截图线程"
            _autoReset.Set();

            // 唤醒"上报线程"
            _uploadSignal.Set();

            // 唤醒"人数线程"
            _countSignal.Set();

            // 等待线程完成
            try
            {
                // The joins run in sequence and can take a while. The schedule thread needs up to
                // one 500 ms slice, the capture thread waits for its whole batch, the delete
                // thread for its 6 s sleep, and the count thread up to 30 s for running jobs.
                _scheduleThread?.Join();
                _executeThread?.Join();
                _uploadThread?.Join();
                _deleteThread?.Join();
                _countThread?.Join();
            }
            catch (Exception ex)
            {
                UsKLogTools.E($"{MethodBase.GetCurrentMethod().Name} 异常",ex);
            }

            // Cleared so that StopThreads called again before a restart joins nothing.
            _scheduleThread = null;
            _executeThread = null;
            _uploadThread = null;
            _deleteThread = null;
            _countThread = null;
        }

        /// <summary>
        /// 线程：调度一键截图
        /// </summary>
        private static void KNCrp_Thread_Schedule()
        {
            KScsRunTools.KSceenShot_Log("线程启动:" + MethodBase.GetCurrentMethod().Name);

            while (_isRunning)
            {
                try
                {
                    // Example with 30 s: at 10:15:42 the next tick is 10:16:00.
                    var nextTick = KCrpThreadTools.GetNextAlignedTime(UsKDateTools.Now(), ScanIntervalSeconds);

                    // 分段睡眠（每 500ms），避免长时间阻塞无法退出
                    while (_isRunning && UsKDateTools.Now() < nextTick)
                    {
                        var sleepMs = (nextTick - UsKDateTools.Now()).TotalMilliseconds;
                        if (sleepMs <= 0) break;

                        // Sleeping in slices of at most 500 ms lets a stop take effect within half
                        // a second.
                        var sleepTime = (int)Math.Min(sleepMs, 500);
                        Thread.Sleep(sleepTime);
                    }

                    // Checked again because the sleep loop also ends when a stop is requested.
                    if (_isRunning)
                    {
                        // 到达扫描时刻，执行扫描
                        ScanAndTrigger();
                    }
                }
                catch (Exception ex)
                {
                    // Errors go only to the console, and the loop continues with the next tick.
                    Console.WriteLine($"{MethodBase.GetCurrentMethod().Name} 异常: {ex.Message}");
                }
            }

            KScsRunTools.KSceenShot_Log($"{MethodBase.GetCurrentMethod().Name} 调度线程已停止");
        }

        /// <summary>
        /// 扫描并触发匹配的任务
        /// </summary>
        private static void ScanAndTrigger()
        {
            var now = UsKDateTools.Now();
            var currentDate = now.ToString("yyyy-MM-dd");
            // Matched against HC_Schedule_Item values. ParseConfig stores Time as "HH:mm", and
            // Date is only trimmed, so it matches only when written as yyyy-MM-dd.
            var currentTime = now.ToString("HH:mm");

            List<HC_Schedule_Item> scheduleSnapshot;
            lock (_configLock)
            {
                // A copy is iterated so a concurrent Clear or replacement of the list cannot break
                // the loop.
                scheduleSnapshot = new List<HC_Schedule_Item>(_scheduleList);
            }

            bool hasNewTask = false;
            foreach (var task in scheduleSnapshot)
            {
                // 检查是否匹配当前日期和时间
                if (task.Date != currentDate || task.Time != currentTime)
                    continue;

                // 生成唯一标识：日期|时间|教室ID
                var key = $"{task.Date}|{task.Time}|{task.RoomId}";

                // 检查是否已触发过
                lock (_configLock)
                {
                    if (_triggeredSet.Contains(key))
                        continue;

                    // Marked as fired before the pending checks. If the room is already waiting or
                    // being counted, this slot is skipped for good rather than retried on the next
                    // scan.
                    _triggeredSet.Add(key);
                }

                // 添加到等待队列
                lock (_waitListLock)
                {
                    // 如果已在队列中，跳过
                    if (waitroomidlist.ContainsKey(task.RoomId))
                        continue;

                    if (waitcountkey.ContainsKey(task.RoomId))
                        continue;

                    waitroomidlist[task.RoomId] = new HC_Run_RoomInfo()
                    {
                        roomId = task.RoomId,
                        time = task.Time,
                    };
                    // The capture thread is woken only when at least one room was really added.
                    hasNewTask = true;
                }
            }

            if (hasNewTask)
            {
                // 唤醒截图线程
                _autoReset.Set();
            }
        }



        /// <summary>
        /// Called by SetRoomInfo after StopThreads, so no capture task is normally holding the
        /// semaphore when it is replaced.
        /// </summary>
        public static void SetFfmpegMaxConcurrency(int maxCount)
        {
            if(maxCount < 1)
            {
                KScsRunTools.KSceenShot_Log($"配置信息:并发数不能小于1，设置失败");
                return;
            }

            lock (_semaphoreLock)
            {
                // If disposing or creating the semaphore throws, the catch installs a new one with
                // a limit of 10.
                try
                {
                    // 释放旧的信号量
                    _FfmpegSemaphore.Dispose();
                    // 创建新信号量，可用计数和最大计数都设为 maxCount
                    _FfmpegSemaphore = new SemaphoreSlim(maxCount);
                    KScsRunTools.KSceenShot_Log($"配置信息:并发采集线程：{maxCount}");
                }
                catch
                {
                    // 若处理失败，回退到默认值
                    _FfmpegSemaphore = new SemaphoreSlim(10);
                }
            }
        }


        /// <summary>
        /// 线程：执行一键截图（仍然使用 AutoResetEvent 触发）
        /// </summary>

        private static void KNCrp_Thread_FFmpeg()
        {
            KScsRunTools.KSceenShot_Log("线程启动:" + MethodBase.GetCurrentMethod().Name);

            while (_isRunning)
            {
                try
                {
                    //等待线程唤醒
                    _autoReset.WaitOne();
                    // An empty dictionary means a wake-up with no work, such as the signal set by
                    // StopThreads.
                    if (waitroomidlist.Count == 0)
                    {
                        continue;
                    }

                    var sw = Stopwatch.StartNew();


                    // 收集本批次的所有任务
                    List<Task> items = new List<Task>();

                    int iYes = 0;
                    int iNo = 0;
                    List<string> errorRoom = new List<string>();

                    // Each task takes its number with Interlocked.Increment, so numbers are
                    // distinct and start at 1 in every batch.
                    int iNumber = 0;

                    // 持续处理队列直到为空
                    while (_isRunning)
                    {
                        HC_Run_RoomInfo roomInfo = null;
                        string roomId = null;

                        // 从队列取出一个任务
                        lock (_waitListLock)
                        {
                            // Takes whichever entry enumerates first. Rooms added by the scanner
                            // during a batch are picked up by this same loop.
                            foreach (var kvp in waitroomidlist)
                            {
                                roomId = kvp.Key;
                                roomInfo = kvp.Value;
                                break;
                            }
                        }

                        //任务全部取出
                        if (roomInfo == null || string.IsNullOrEmpty(roomId))
                        {
                            // An empty dictionary ends collection, and the batch then waits for
                            // its tasks.
                            break;
                        }


                        lock (_waitListLock)
                        {
                            // 移除已取出的任务
                            if (waitroomidlist.ContainsKey(roomId))
                            {
                                waitroomidlist.Remove(roomId);
                            }
                        }

                        // Blocks this thread until a slot is free, so at most the configured
                        // number of captures run at once. Each task gives its slot back in
                        // finally.
                        _FfmpegSemaphore.WaitAsync().Wait();
                        var task = Task.Run(async () =>
                        {
                            try
                            {
                                var kone = await KCrpRunTools.KSceenShotInV2(roomInfo, Interlocked.Increment(ref iNumber));
                                if (kone.result == 0)
                                {
                                    Interlocked.Increment(ref iYes);
                                }
                                else
                                {
                                    // The lock is needed because List is not safe for concurrent
                                    // Add from parallel tasks.
                                    lock (errorRoom) errorRoom.Add(roomInfo.roomId);
                                    Interlocked.Increment(ref iNo);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A thrown exception is logged but counted neither as success nor
                                // as failure.
                                KScsRunTools.KSceenShot_Log($"{MethodBase.GetCurrentMethod().Name} 截图失败: {ex.Message}");
                            }
                            finally
                            {
                                _FfmpegSemaphore.Release();
                            }
                        });
                        items.Add(task);
                    }

                    // 等待所有任务完成
                    if (items.Count > 0)
                    {
                        // The summary below is logged only after every task of the batch has
                        // ended.
                        Task.WaitAll(items.ToArray());
                    }

                    var fc = new List<string>();
                    if (iNo > 0)
                    {
                        foreach (var rkey in errorRoom)
                        {
                            // 查找原始行数据
                            var origin = KScsTools._crpconfig.roomlist.FirstOrDefault(t => t.roomid == rkey);
                            if (origin != null)
                            {
                                // 格式化输出
                                var desc = $"{origin.rbuilding}{origin.roomname}/{rkey}";
                                fc.Add(desc);
                            }

                        }
                    }


                    sw.Stop();

                    // ==================== 输出详细日志 ====================
                    var roomCount = items.Count;
                    var elapsedSeconds = sw.Elapsed.TotalSeconds;
                    // Example: 12 s for 4 rooms gives an average of 3.000 s.
                    var avgSeconds = roomCount > 0 ? (elapsedSeconds / roomCount) : 0;

                    KScsRunTools.KSceenShot_Log("==============================================");
                    KScsRunTools.KSceenShot_Log("本次批次执行完成");
                    KScsRunTools.KSceenShot_Log($"执行任务总数：{roomCount} 个;成功：{iYes} 个;失败：{iNo} 个;");

                    // 如果有失败的教室，输出失败列表
                    if (fc.Count > 0)
                    {
                        KScsRunTools.KSceenShot_Log("失败的教室列表：" + string.Join(", ", fc));
                    }

                    KScsRunTools.KSceenShot_Log($"总耗时：{elapsedSeconds:F3} 秒");
                    KScsRunTools.KSceenShot_Log($"平均每个任务耗时：{avgSeconds:F3} 秒");
                    KScsRunTools.KSceenShot_Log("==============================================");
                }
                catch (Exception ex)
                {
                    KScsRunTools.KSceenShot_Log($"{MethodBase.GetCurrentMethod().Name}异常: {ex.Message}");
                }

                // The reset drops a signal left over from rooms already drained in this batch. The
                // re-check sets it again if rooms arrived after the loop ended.
                _autoReset.Reset();

                // 重新检查是否有新任务（防止丢失信号）
                if (waitroomidlist.Count > 0)
                {
                    _autoReset.Set();
                }
            }



            KScsRunTools.KSceenShot_Log($"{MethodBase.GetCurrentMethod().Name}截图线程已停止");
        }

        /// <summary>
        /// 获取人数获取并发
        /// </summary>
        /// <returns></returns>
        private static int GetWorkCount()
        {
            // A zero or negative work_count becomes 1, so the semaphore built from it always has
            // at least one slot.
            var workCount = KCrpConfigTools._crp2config.work_count;
            return workCount > 0 ? workCount : 1;
        }



        /// <summary>
        /// 把一张图片添加到成功获取人数的教室里
        /// </summary>
        /// <param name="item"></param>
        public static void AddToCount(KCrpEntity_Response item)
        {
            // TryAdd fails for a key already queued or running, so that duplicate is dropped until
            // the earlier job's finally removes the key.
            if (waitcountkey.TryAdd(item.key, item.key))
            {
                waitcountlist.Enqueue(item);
                _countSignal.Set();
            }
        }
        /// <summary>
        /// 线程：获取教室人数线程
        /// </summary>
        private static void KNCrp_Thread_UserCountGet()
        {
            KScsRunTools.KSceenShot_Log("线程启动:" + MethodBase.GetCurrentMethod().Name);

            while (_isRunning)
            {
                try
                {
                    // Returns at once while the manual-reset event is still set, which keeps the
                    // thread draining until it resets the event itself.
                    _countSignal.WaitOne();

                    // 持续处理队列直到为空
                    while (_isRunning && waitcountlist.Count > 0)
                    {
                        KCrpEntity_Response item = null;

                        if (!waitcountlist.TryDequeue(out item))
                        {
                            break;
                        }

                        // A null entry ends this drain pass.
                        if (item == null)
                            break;

                        // 异步处理，并发数受信号量控制
                        _countSemaphore.Wait();  // 阻塞等待，直到有空闲名额


                        // A stop may arrive while waiting for a slot. The slot is returned and the
                        // item is put back at the end of the queue.
                        if (!_isRunning)
                        {
                            _countSemaphore.Release();
                            waitcountlist.Enqueue(item); // 重新入队（可选）
                            break;
                        }

                        // 增加运行计数
                        Interlocked.Increment(ref _countRunningCount);

                        // The closure captures this local so each task keeps its own item.
                        var currentItem = item;

                        // The task is not awaited. Only the semaphore limits how many run, and
                        // _countRunningCount tracks them.
                        Task.Run(async () =>
                        {
                            try
                            {
                                await KCrpRunTools.KSceenShot_Count_In(currentItem);
                            }
                            catch (Exception ex)
                            {
                                KScsRunTools.KSceenShot_Log($"{MethodBase.GetCurrentMethod().Name} 分析失败: {ex.Message}");
                            }
                            finally
                            {
                                // The key is freed even when counting fails, so the same key can
                                // be queued again.
                                waitcountkey.TryRemove(currentItem.key, out _);

                                // 任务完成后释放名额
                                _countSemaphore.Release();

                                // 减少运行计数
                                Interlocked.Decrement(ref _countRunningCount);
                            }
                        });
                    }


                    // The reset and re-check keep an item enqueued just after the drain loop from
                    // waiting for a later signal.
                    _countSignal.Reset();

                    // 重新检查是否有新任务（防止丢失信号）
                    if (!waitcountlist.IsEmpty)
                    {
                        _countSignal.Set();
                    }
                }
                catch (Exception ex)
                {
                    KScsRunTools.KSceenShot_Log($"{MethodBase.GetCurrentMethod().Name} 线程异常: {ex.Message}");
                    // Pausing 1 s after an error keeps a persistent failure from spinning the
                    // loop.
                    Thread.Sleep(1000);  // 异常后等待1秒再继续
                }
            }


            // 关闭时等待运行中的任务完成（可选）
            var waitCount = 0;
            // 60 checks of 500 ms give at most 30 s of waiting.
            while (_countRunningCount > 0 && waitCount < 60) // 最多等待30秒
            {
                Thread.Sleep(500);
                waitCount++;
            }

            if (_countRunningCount > 0)
            {
                KScsRunTools.KSceenShot_Log($"{MethodBase.GetCurrentMethod().Name} 人数线程停止时仍有 {_countRunningCount} 个任务未完成");
            }

            KScsRunTools.KSceenShot_Log($"{MethodBase.GetCurrentMethod().Name} 人数线程已停止");
        }



        // 上报队列
        private static ConcurrentQueue<KNCrp_RoomHCInterface> _uploadQueue = new ConcurrentQueue<KNCrp_RoomHCInterface>();
        /// <summary>
        /// StopThreads also sets this event. Static field initialisers run before any static method
        /// of the class, so it exists by then.
        /// </summary>
        private static ManualResetEvent _uploadSignal = new ManualResetEvent(false);

        /// <summary>
        /// 添加上报任务到队列
        /// </summary>
        public static void AddToUploadQueue(KNCrp_RoomHCInterface item)
        {
            // Enqueued before the signal, so a woken upload thread always finds the item.
            _uploadQueue.Enqueue(item);
            _uploadSignal.Set();
        }

        /// <summary>
        /// 批量添加上报任务
        /// </summary>
        public static void AddRangeToUploadQueue(IEnumerable<KNCrp_RoomHCInterface> items)
        {
            // Only one signal is sent for the whole range, after every item is queued.
            foreach (var item in items)
            {
                _uploadQueue.Enqueue(item);
            }
            _uploadSignal.Set();
        }

        private const int BATCH_SIZE = 5;  // 每批上报数量

        private static void KNCrp_Thread_UploadResult()
        {
            KScsRunTools.KSceenShot_Log("线程启动:" + MethodBase.GetCurrentMethod().Name);
        
            while (_isRunning)
            {
                try
                {
                    // 等待有新数据信号
                    _uploadSignal.WaitOne();
        
                    // 持续处理队列直到为空
                    while (_isRunning && !_uploadQueue.IsEmpty)
                    {
                        // 取出一批数据（最多5条）
                        var batch = new List<KNCrp_RoomHCInterface>();
                        // Example: 12 queued items go out as batches of 5, 5 and 2.
                        for (var i = 0; i < BATCH_SIZE; i++)
                        {
                            if (_uploadQueue.TryDequeue(out var item))
                            {
                                batch.Add(item);
                            }
                            else
                            {
                                break;
                            }
                        }
        
                        if (batch.Count == 0)
                            break;
        
                        
                        // 调用上报接口
                        try
                        {
                            // A batch whose upload throws is logged and not put back on the queue.
                            KCrpRunTools.KSceenShotUpload(batch);
                        }
                        catch (Exception ex)
                        {
                            KScsRunTools.KSceenShot_Log($"{MethodBase.GetCurrentMethod().Name} 上报失败: {ex.Message}");
                        }
                            
                        // 避免频繁调用接口，稍作等待
                        if (!_uploadQueue.IsEmpty)
                        {
                            // The 10 ms pause happens only between batches while more items
                            // remain.
                            Thread.Sleep(10);
                        }
                    }
        
                    // 队列已空，重置信号
                    _uploadSignal.Reset();
        
                    // 重新检查是否有新任务（防止丢失信号）
                    if (!_uploadQueue.IsEmpty)
                    {
                        // The queue is checked again after the reset so an item added in the
                        // meantime still wakes the next pass.
                        _uploadSignal.Set();
                    }
                }
                catch (Exception ex)
                {
                    KScsRunTools.KSceenShot_Log($"{MethodBase.GetCurrentMethod().Name} 线程异常: {ex.Message}");
                    Thread.Sleep(1000);
                }
            }

            KScsRunTools.KSceenShot_Log($"{MethodBase.GetCurrentMethod().Name} 上报线程已停止");
        }


        /// <summary>
        /// 线程：删除一天之前的数据
        /// </summary>
        private static void KNCrp_Thread_DeleteImages()
        {
            KScsRunTools.KSceenShot_Log("线程启动:" + MethodBase.GetCurrentMethod().Name);

            while (_isRunning)
            {
                try
                {
                    var dateString = UsKDateTools.UsToolsGetDateNow(0, UsDateToolsFormat.YMD);
                    // The day is recorded before KDeleteDayFile runs, so a failed deletion is not
                    // retried until the date changes.
                    if (KCrpConfigSizeTools._crpsizeconfig.last_delete_day != dateString)
                    {
                        KCrpConfigSizeTools._crpsizeconfig.last_delete_day = dateString;
                        KCrpRunTools.KDeleteDayFile();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"{MethodBase.GetCurrentMethod().Name} 异常: {ex.Message}");
                }

                // The 6 s sleep is the polling period, and also how long StopThreads may wait for
                // this thread.
                Thread.Sleep(1000 * 6);
            }

            KScsRunTools.KSceenShot_Log($"{MethodBase.GetCurrentMethod().Name} 删除文件线程已停止");
        }
    }
}
