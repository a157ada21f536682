/*
 * Appends timestamped, row-numbered entries to a text file. Each instance write opens the file in
 * append mode. If a write fails, the instance switches to cache mode, queues the unwritten entries
 * and starts a background thread that retries every 500 ms until the queue is flushed. Calls made
 * while that thread exists take its lock and join the queue. LogFileEx lets callers log through a
 * reference that may be null, and the static log writes once with no row numbers, pid, cache or
 * retry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Windows.Forms;

namespace Quarelix.Core.IO
{
    public static class LogFileEx
    {
        /// <summary>
        /// A null LogFile is ignored, so callers need not check it.
        /// </summary>
        public static void LogText(this LogFile logFile, params string[] msgs)
        {
            if (logFile == null)
                return;
            logFile.log(msgs);
        }
    }
    public class LogFile
    {
        public FileInfo file;
        DirectoryInfo folder = null;

        /// <summary>
        /// The folder is checked once, then again after any failed write, so a deleted folder gets
        /// recreated.
        /// </summary>
        bool checkFolderExists = true;
        /// <summary>
        /// Running line counter over every write of this instance; the header line and each message
        /// line each take one number.
        /// </summary>
        int row = 0;
        int pid = 0;
        Encoding enc = Encoding.UTF8;

        bool cacheMode = false;
        List<DateTime> cachedNows = new List<DateTime>();
        List<string[]> cachedMessages = new List<string[]>();

        ParameterizedThreadStart callTryAgain = new ParameterizedThreadStart(TryAgain);
        /// <summary>
        /// Non-null only while a retry is pending, and it doubles as the lock object shared by log
        /// and TryAgain.
        /// </summary>
        Thread threadTryAgain = null;

        public LogFile(string filename)
        {
            FileInfo file = null;
            // A name containing ':' or starting with "\\" is taken as an absolute path. Anything
            // else, including null, is placed in the executable's folder.
            if (filename?.IndexOf(':') >= 0 || filename?.StartsWith(@"\\") == true)
                file = new FileInfo(filename);
            else
            {
                string exePath = Application.ExecutablePath; // accounts for ClickOnce issues with Application.StartupPath
                FileInfo fi = new FileInfo(exePath);
                if (string.IsNullOrWhiteSpace(filename))
                {
                    // append a date in yyyyMMdd format, exclude extension
                    filename = Path.GetFileNameWithoutExtension(fi.Name);
                    // For app.exe this gives "app_" plus the day as yyyyMMdd plus "_log.txt".
                    filename += "_" + DateTime.Today.ToString("yyyyMMdd") + "_log.txt";
                }
                file = new FileInfo(Path.Combine(fi.Directory.FullName, filename));
            }
            init(file.Directory, file.Name);
        }

        public LogFile(FileInfo file)
        {
            this.file = file;
            init(file.Directory, file.Name);
        }

        public LogFile(DirectoryInfo path, string filename)
        {
            init(path, filename);
        }

        void init(DirectoryInfo path, string filename)
        {
            file = new FileInfo(Path.Combine(path.FullName, filename));
            folder = path;
            try
            {
                // The process id is read once for the header lines; if it cannot be read it stays
                // 0.
                using (Process p = Process.GetCurrentProcess())
                {
                    pid = p.Id;
                }
            }
            catch { }
        }

        public void log(params string[] msgs)
        {
            // The field is read once into a local so that the lock target cannot turn null between
            // the check and the lock when TryAgain clears it.
            object retryLock = threadTryAgain;
            if (retryLock != null)
            {
                lock (retryLock)
                {
                    // log is queued until exception is resolved
                    logInternal(DateTime.Now, msgs);
                }
            }
            else
                logInternal(DateTime.Now, msgs);
        }

        void logInternal(DateTime now, string[] msgs)
        {
            // Set only after a failed write and cleared by TryAgain after a successful flush.
            // Meanwhile entries just queue in memory.
            if (cacheMode)
            {
                cachedNows.Add(now);
                cachedMessages.Add(msgs);
            }
            else
            {
                IList<DateTime> nows = new DateTime[] { now };
                IList<string[]> messages = new List<string[]>() { msgs };
                logInternalWrite(nows, messages, true);
            }
        }

        void logInternalWrite(IList<DateTime> nowsArr, IList<string[]> msgsArr, bool startThreadOnError)
        {
            // Index of the entry being written. On failure, that entry and all later ones are
            // queued again.
            int n = 0;
            try
            {
                if (checkFolderExists)
                {
                    if (!Directory.Exists(folder.FullName))
                        Directory.CreateDirectory(folder.FullName);
                    checkFolderExists = false;
                }

                using (var sw = new StreamWriter(file.FullName, true, enc))
                {
                    for (int i = 0; i < nowsArr.Count; i++)
                    {
                        n = i;

                        DateTime now = nowsArr[i];
                        // Header line format: row, tab, "yyyy-MM-dd HH:mm:ss", weekday and "pid:"
                        // with the id. Each message follows on its own numbered line, and one
                        // blank line ends the batch.
                        sw.WriteLine((row++) + "\t" + now.ToString("yyyy-MM-dd HH:mm:ss") + " " + now.DayOfWeek + " pid:" + pid);

                        string[] msgs = msgsArr[i];
                        foreach (string msg in msgs)
                            sw.WriteLine((row++) + "\t" + msg);
                    }

                    sw.WriteLine();
                    sw.Flush();
                    sw.Close();
                }
            }
            catch
            {
                // Only a write started by log sets up the retry. TryAgain passes false, so its
                // failures rethrow and leave the queue untouched.
                if (startThreadOnError)
                {
                    cacheMode = true;
                    checkFolderExists = true;
                    for (int i = n; i < nowsArr.Count; i++)
                    {
                        DateTime now = nowsArr[i];
                        string[] msgs = msgsArr[i];
                        cachedNows.Add(now);
                        cachedMessages.Add(msgs);
                    }

                    threadTryAgain = new Thread(callTryAgain);
                    threadTryAgain.Name = "LogFileThread";
                    threadTryAgain.IsBackground = true;
                    threadTryAgain.Start(this);
                }
                else
                    throw; // TryAgain keeps the queue and tries again
            }
        }

        /// <summary>
        /// Holds the lock captured at start for each attempt. On success it clears the queue,
        /// leaves cache mode and nulls threadTryAgain, which ends the thread; otherwise it sleeps
        /// and retries.
        /// </summary>
        static void TryAgain(object obj)
        {
            LogFile o = (LogFile)obj;
            object retryLock = o.threadTryAgain;

            while (true)
            {
                Thread.Sleep(500); // retry frequency
                try
                {
                    lock (retryLock)
                    {
                        o.logInternalWrite(o.cachedNows, o.cachedMessages, false);
                        o.cachedNows.Clear();
                        o.cachedMessages.Clear();
                        o.cacheMode = false;
                        o.threadTryAgain = null;
                        break;
                    }
                }
                catch
                {
                    // keep trying until file exception is resolved
                }
            }
        }

        // simply write to the file without exception handling
        public static void log(FileInfo file, params string[] msgs)
        {
            // Creates the folder if needed; the header carries only the time and weekday, and
            // errors reach the caller.
            if (!file.Directory.Exists)
                file.Directory.Create();

            using (var sw = new StreamWriter(file.FullName, true, Encoding.UTF8))
            {
                DateTime now = DateTime.Now;
                sw.WriteLine(now.ToString("yyyy-MM-dd HH:mm:ss") + " " + now.DayOfWeek);

                foreach (string msg in msgs)
                    sw.WriteLine(msg);
                sw.WriteLine();

                sw.Flush();
                sw.Close();
            }
        }
    }
}
