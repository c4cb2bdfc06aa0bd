/*
 * Appends timestamped trace lines to one log file through a lazily created shared instance, which
 * the static methods reach via Log. SetLoggerPath should run before the first logging call,
 * because the instance copies the path when it is built. Each write formats the message, takes the
 * instance's mutex, opens the file for append, writes one line and closes it, discarding file
 * errors. Conditional attributes decide at compile time which trace calls exist, while the verbose
 * and disabled flags filter at run time.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using Lorbenix.GenericLib;

namespace SurveyToGo.Installer
{
    public class InstLogger
    {
        #region Statics
        private static String kLogFile = @"\STGLog.txt";
        /// <summary>
        /// 1048576 bytes is 1 MiB; a log larger than this is deleted when the instance is first
        /// built in a process.
        /// </summary>
        private const int kMaxLogSize = 1048576;

        private static InstLogger sLog = null;
        private static Boolean sVerbose;
        public static void SetLoggerPath(String inPath, Boolean inVerbose)
        {
            kLogFile = inPath;
            sVerbose = inVerbose;
        }
        #endregion Statics


        string mLog;
        Mutex mMutex;

        private static InstLogger Log
        {
            get
            {
                // The lock makes concurrent first calls build only one instance.
                lock (typeof(InstLogger))
                {
                    if (sLog == null)
                        sLog = new InstLogger(kLogFile);
                }

                return sLog;
            }
        }

        private InstLogger(string inLogFile)
        {
            mLog = inLogFile;
            // An unnamed Mutex, so it coordinates only the threads that share this instance.
            mMutex = new Mutex();

            // kLogFile and inLogFile hold the same path here, since Log passes kLogFile.
            FileInfo fiLOG = new FileInfo(kLogFile);
            if (fiLOG.Exists && fiLOG.Length > kMaxLogSize)
            {
                fiLOG.Delete();
            }
        }

        Boolean mDisabled = false;

        void Add(Boolean fShowTime, eLogEntry inEntry, String inFormat, params object[] inParams)
        {
            if (mDisabled)
            {
                return;
            }

            StreamWriter writer = null;

            try
            {
                #region Verify params are OK
                String buf;

                try
                {
                    // Arguments are applied only when some are given, so a message with literal
                    // braces and no arguments is written unchanged; if formatting fails, e.g.
                    // "{2}" with one argument, the raw format is logged with a **** prefix.
                    buf = inFormat;
                    if (inParams.Length > 0)
                        buf = string.Format(buf, inParams);
                }
                catch
                {
                    buf = "**** " + inFormat;
                }

                #endregion

                mMutex.WaitOne();

                // FileShare.None keeps the file exclusive while the line is written; an open
                // failure, such as a missing directory, is caught below and that line is lost.
                FileStream fs = new FileStream(mLog, FileMode.Append, FileAccess.Write, FileShare.None);

                writer = new StreamWriter(fs);

                DateTime now = DateTime.Now;
                if (fShowTime)
                {
                    // The line holds the time in yyyy-MM-dd|HH:mm:ss form, a tab, PPCTRACE or
                    // PPCDB, a tab and the message.
                    writer.WriteLine("{0:yyyy-MM-dd|HH:mm:ss}\t{1}\t{2}", now, inEntry, buf);
                }
                else
                {
                    writer.WriteLine(buf);
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }
            finally
            {
                try
                {
                    if (writer != null)
                        writer.Close();
                }
                catch { };

                // Released in finally, so the mutex is freed even when opening or writing the file
                // failed.
                mMutex.ReleaseMutex();

            }
        }

        public static String GetAllLogs()
        {
            return Log.DoGetAllLogs();
        }

        private String DoGetAllLogs()
        {
            String JustTheString = String.Empty;
            try
            {
                mMutex.WaitOne();

                // A missing log file throws FileNotFoundException to the caller; only the mutex
                // release is guaranteed.
                FileStream fs = new FileStream(Log.mLog, FileMode.Open, FileAccess.Read);
                using (StreamReader reader = new StreamReader(fs))
                {
                    JustTheString = reader.ReadToEnd();
                }
            }
            finally
            {
                mMutex.ReleaseMutex();
            }

            return JustTheString;
        }

        public static void DisableLog() 
        {
            Log.mDisabled = true; 
        }

        [Conditional("LOG")]
        public static void AddReleaseTrace(String inFormat, params object[] inParams)
        {
            // Calls to this method are removed at compile time unless the calling code defines
            // LOG.
            Log.Add(true, eLogEntry.PPCTRACE, inFormat, inParams);
        }

        [Conditional("DEBUG")]
        public static void AddTraceDEBUG(String inFormat, params object[] inParams)
        {
            // Writes only if the caller defines DEBUG and this class was compiled with TRACE or
            // LOG, because AddTrace is conditional too.
            AddTrace(inFormat, inParams);
        }


        [Conditional("DEBUG")]
        public static void AddTraceDB(String inFormat, params object[] inParams)
        {
            Log.Add(true, eLogEntry.PPCDB, inFormat, inParams);
        }

        public static void AddVerboseTrace(String inFormat, params object[] inParams)
        {
            // A run-time filter set by SetLoggerPath, independent of the compile symbols.
            if (sVerbose)
            {
                Log.Add(true, eLogEntry.PPCTRACE, inFormat, inParams);
            }
        }

        [Conditional("TRACE")]
        [Conditional("LOG")]
        public static void AddTrace(String inFormat, params object[] inParams)
        {
            Log.Add(true, eLogEntry.PPCTRACE, inFormat, inParams);
        }

        public static void AddTraceHard(String inFormat, params object[] inParams)
        {
            // Writes even after DisableLog by clearing the flag for this one call and then
            // restoring the previous value.
            Boolean prevDisabled = Log.mDisabled;
            Log.mDisabled = false;
            Log.Add(true, eLogEntry.PPCTRACE, inFormat, inParams);
            Log.mDisabled = prevDisabled;
        }

        public static void AddExceptionTraceHard(Exception e)
        {
            AddTraceHard("*************Exception :{0}", e);
        }

        public static void AddExceptionTrace(Exception e)
        {
            AddTrace("*************Exception :{0}", e);
        }

        public static void AddExceptionTraceHard(String inPrefix, Exception e)
        {
            // The format swaps the arguments so the prefix prints first: prefix "Setup" yields
            // "*************Setup Exception :" followed by the exception text.
            AddTraceHard("*************{1} Exception :{0}", e, inPrefix);
        }

        public static void AddExceptionTrace(String inPrefix, Exception e)
        {
            AddTrace("*************{1} Exception :{0}", e, inPrefix);
        }
    }

    public enum eLogEntry
    {
        PPCTRACE, PPCDB
    }
}
