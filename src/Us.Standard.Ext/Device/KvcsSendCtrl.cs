/*
 * Asks a child process to stop the way an interactive interrupt would, falling back to a hard
 * kill. StopProcess sends Ctrl+C on Windows through the console APIs, or SIGINT elsewhere through
 * the kill command, then waits one second before killing and waiting without limit. Any exception
 * along the way is logged rather than thrown.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Us.Standard.UsTools;
namespace Us.Standard.Ext;

public static class KvcsSendCtrl
    {
        // Windows API
        [DllImport("kernel32.dll")]
        private static extern bool GenerateConsoleCtrlEvent(uint dwCtrlEvent, uint dwProcessGroupId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(uint dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeConsole();

        private const uint CTRL_C_EVENT = 0;

        /// <summary>
        /// Windows平台发送Ctrl+C
        /// </summary>
        public static void SendCtrlC(Process process)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                throw new PlatformNotSupportedException("SendCtrlC Only Windows");

            // A process can be attached to only one console, so if the caller already has one this
            // call fails and the method returns without sending anything or reporting an error.
            if (AttachConsole((uint)process.Id))
            {
                GenerateConsoleCtrlEvent(CTRL_C_EVENT, (uint)process.Id);
                // Detaches from the target's console so the caller does not stay attached to it.
                FreeConsole();
            }
        }

        /// <summary>
        /// Linux/Mac平台发送SIGINT
        /// </summary>
        public static void SendSigInt(Process process)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux) &&
                !RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                throw new PlatformNotSupportedException("SendSigInt Only Linux/OSX");

            // Signal 2 is SIGINT; the kill command is started but not waited for, so the signal
            // may arrive after the one-second wait in StopProcess has already begun.
            Process.Start("kill", $"-2 {process.Id}");
        }

        /// <summary>
        /// 跨平台发送Ctrl+C/SIGINT
        /// </summary>
        public static void SendCtrlC_CrossPlatform(Process process)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                SendCtrlC(process);
            }
            else
            {
                SendSigInt(process);
            }
        }

        /// <summary>
        /// 优雅停止进程
        /// </summary>
        public static void StopProcess(Process process)
        {
            try
            {
                // On a platform other than Windows, Linux or macOS, SendSigInt throws
                // PlatformNotSupportedException, which the catch below logs, so neither a signal
                // nor Kill is applied.
                SendCtrlC_CrossPlatform(process);
                if (!process.WaitForExit(1000))
                {
                    process.Kill();
                    // Waits without a limit after Kill, so StopProcess returns only once the
                    // process has exited.
                    process.WaitForExit();
                }
            }
            catch (Exception e)
            {
                UsKLogTools.E("Stop Process Error:", e);
            }
        }


    }
