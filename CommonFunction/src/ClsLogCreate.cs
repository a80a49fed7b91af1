/*
 * Appends a user-tagged message to a per-module text file under a per-day folder of the
 * application base directory, creating the folders and the file on first use.
 */
using System;
using System.IO;

namespace CommonFunction
{
    public class ClsLogCreate
    {
        /// <summary>
        /// Static, so every instance shares it and concurrent calls in the process serialize the
        /// exists-then-create-or-append check.
        /// </summary>
        private static readonly object logFileLock = new object();
        public void fnComLogCreate(string ModuleId, string LogError, string UserId)
        {
            string sUserInfo = UserId + ":" + LogError;
            string MyDocumentPath = AppDomain.CurrentDomain.BaseDirectory + "\\WinCloudLog";

            if (!Directory.Exists(MyDocumentPath))
                Directory.CreateDirectory(MyDocumentPath);

            // Day-month-year stamp names the daily subfolder, so each day's logs land in a new
            // directory.
            string _TodayDateString = DateTime.Now.ToString("ddMMyyyy");

            string LogPath = AppDomain.CurrentDomain.BaseDirectory + "\\WinCloudLog\\" + _TodayDateString;

            string _FilePath = (ModuleId.Trim() + "_LogFile.txt");

            string sFilepath = AppDomain.CurrentDomain.BaseDirectory + "\\WinCloudLog\\" + _TodayDateString + "\\" + _FilePath;


            lock (logFileLock)
            {
                if (!Directory.Exists(LogPath))
                    Directory.CreateDirectory(LogPath);
                if (!File.Exists(sFilepath))
                {
                    using (StreamWriter objLogTextFile = File.CreateText(sFilepath))
                    {
                        // A new file starts with its own write time, its full path and then the
                        // message.
                        objLogTextFile.WriteLine(File.GetLastWriteTime(sFilepath) + Environment.NewLine + sFilepath + Environment.NewLine + sUserInfo);
                    }
                }
                else
                {
                    // Later entries are prefixed with "Date :" and the current time.
                    File.AppendAllText(sFilepath, "Date :" + DateTime.Now + Environment.NewLine + sUserInfo);
                }
            }
        }
    }
}
