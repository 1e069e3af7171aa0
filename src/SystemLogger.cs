/*
 * Static file logger shared by the whole export: one StreamWriter opened once by InitSystemLogger
 * and written by logInfo, logDebug and logError, each adding a timestamp prefix. Initialization
 * picks the first writable folder among the requested path, LogFilePath and the application base
 * directory, and opens an appending log file there, trying numbered names if the main one cannot
 * be opened. Before initialization and after clearLogger, every log call does nothing. The three
 * log levels write in exactly the same way.
 */
using System;
using System.IO;


namespace PlusWorkflowExport
{
    class SystemLogger
    {
        /// <summary>
        /// Tests writability by creating and deleting a uniquely named temp file. destDir is joined
        /// without a separator, so it should end in one; an empty or missing folder returns false.
        /// </summary>
        public static bool HasFolderWritePermission(string destDir)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(destDir)   && System.IO.Directory.Exists(destDir))
            {
                string sTempName = "temp_" + Path.GetRandomFileName();
                string fileName = destDir + sTempName + ".log";

                try
                {
                    StreamWriter testFile = new StreamWriter(fileName, true);
                    logInfo("New file created with name:" + fileName);
                    testFile.Close();
                    File.Delete(fileName);
                    return true;

                }
                catch
                {
                    return false;
                }
            }

            return result;
        }

        /// <summary>
        /// Replaced with fileLog during initialization; only fileLog makes the log methods write.
        /// </summary>
        public static String LogType = "eventLog";

        private static bool isInit = false;


        /// <summary>
        /// Fallback folder when the requested one fails the write test, and the last resort when no
        /// folder passes.
        /// </summary>
        public static String LogFilePath = "c:\\Temp\\";

        public static  StreamWriter file = null;


        public static void InitSystemLogger(String logPath)
        {
            if (!isInit)
            {
                string app_dir = logPath;

                // Fallback order is logPath, LogFilePath, then the base directory; if none passes,
                // LogFilePath is used anyway.
                if (!HasFolderWritePermission(logPath))
                {
                    app_dir = LogFilePath;


                    if (!HasFolderWritePermission(app_dir))
                    {
                        app_dir = System.AppDomain.CurrentDomain.BaseDirectory;
                        if (!HasFolderWritePermission(app_dir))
                        {
                            app_dir = LogFilePath;
                        }
                    }
                }

                bool file_opened = false;
                String log_name = "PlusWorkfowRelease";
                String log_file = app_dir + log_name + ".log";
                

                LogType = "fileLog";
                if (LogType.CompareTo("fileLog") == 0)
                {
                    // Set before the file opens so the logInfo call inside the retry loop writes
                    // into the newly opened file.
                    isInit = true;
                    try
                    {
                        
                        file = new StreamWriter(log_file, true);
                        file_opened = true;

                    }
                    catch (Exception e)
                    {

                        // Tries PlusWorkfowRelease1.log, PlusWorkfowRelease2.log and so on, for
                        // example when the main file is held by another process, and gives up
                        // after 10000 names.
                        int i = 1;
                        String cause = e.Message;
                        while (!file_opened)
                        {
                            try
                            {
                                log_file = app_dir + log_name + i + ".log";
                                file = new StreamWriter(log_file, true);
                                file_opened = true;
                                logInfo("New file created with name:" + log_file+" becease:"+cause);
                            } catch (Exception e2)
                            {
                                cause = e2.Message;

                                i++;
                                if(i>10000)
                                {
                                    isInit = false;
                                    break;
                                }
                            }
                        }
                    }
                    

                    // If every attempt failed, no file is open and logging stays off.
                    logInfo("Start");
                    // AutoFlush makes each line reach the file as it is written instead of waiting
                    // for Close.
                    if (file_opened)
                        file.AutoFlush = true;
                }

                logInfo("app_dir:" + app_dir);
                logDebug("logType:" + LogType);
                logInfo("app_dir_org:" + app_dir);
                logDebug("logPath_org:" + logPath);
            }

            
        }

        /// <summary>
        /// Uses the base directory, or LogFilePath if that is not writable, then delegates; the
        /// overload runs its write checks on that folder again.
        /// </summary>
        public static void InitSystemLogger()
        {
            if (!isInit)
            {
                String app_dir = System.AppDomain.CurrentDomain.BaseDirectory;
                if (!HasFolderWritePermission(app_dir))
                {
                    app_dir = LogFilePath;
                }
                InitSystemLogger(app_dir);
            }
        }


        public static void logInfo(String message)
        {
            if (isInit)
            {
                if (LogType.CompareTo("fileLog") == 0)
                {
                    log(file, message);
                }
            }
        }

        public static void logDebug(String message)
        {
            if (isInit)
            {
                if (LogType.CompareTo("fileLog") == 0)
                {
                    log(file, message);
                }
            }
        }

        public static void logError(String message)
        {
            if (isInit)
            {

                if (LogType.CompareTo("fileLog") == 0)
                {
                    log(file, message);
                }
            } 

        }

        public static void log(StreamWriter file, String msg)
        {
            // Local time with a 24-hour hour and an AM/PM designator appended, followed by the
            // message.
            file.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss tt") + " " + msg);
        }




        /// <summary>
        /// Closing resets isInit so a later Init call can reopen the log; with no file opened there
        /// is nothing to close.
        /// </summary>
        public static void clearLogger()
        {
            if (LogType.CompareTo("fileLog") == 0)
            {
                if (file != null)
                    file.Close();
                isInit = false;
            }
        }


    }
}
