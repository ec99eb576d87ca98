/*
 * Inspects running processes: KillProcess kills those with a given name that started less than
 * runTime seconds ago, and IsFileOpened reports whether any process's main window title contains
 * the given text.
 */
using System;
using System.Diagnostics;

namespace Ixleren.App.Utility
{
    public class ProcessHelper
    {

        public static void KillProcess(string processName, int runTime = int.MaxValue)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            foreach (var process in processes)
            {
                // The default runTime of int.MaxValue admits every process started before now.
                if ((DateTime.Now - process.StartTime).TotalSeconds > 0
                  && (DateTime.Now - process.StartTime).TotalSeconds < runTime)
                {
                    process.Kill();
                }
            }
        }

        public static bool IsFileOpened(string fileName)
        {
            Process[] processes = Process.GetProcesses();

            foreach (Process process in processes)
            {
                if (process.MainWindowTitle.Contains(fileName))
                {
                    return true;
                }
            }

            return false;
        }


    }
}
