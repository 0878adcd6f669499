using System;
using System.IO;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.AccessControl;

namespace MELTAZA.ELNOREN.Tools
{
    /// <summary>
    /// Static logger that writes to one shared file and raises Logged after each entry it writes.
    /// </summary>
    public static class OBLogger
    {
        #region Events
        public static event EventHandler<LoggedEventArgs> Logged;
        #endregion

        #region Properties
        public static int LogSeverityLevel
        {
            get
            {
                return logSeverityLevel;
            }
            set
            {
                logSeverityLevel = value;
            }
        }
        public static string OBLogPath
        {
            get
            {
                // An empty override counts as unset and falls back to the shared path.
                if (!String.IsNullOrEmpty(overridingLogPath))
                    return overridingLogPath;
                return Path.Combine(Application.CommonAppDataPath, "OBLog.log");
            }
            set
            {
                overridingLogPath = value;
            }
        }
        #endregion

        #region Variables
        private static int logSeverityLevel = 1;
        private static string overridingLogPath = null;
        #endregion

        #region Methods
        public static void WriteOBLog(string heading, string logItem, int severity)
        {
            try
            {
                // Entries below the threshold are dropped; with the default level of 1, severity 0
                // is never written.
                if (severity >= logSeverityLevel)
                {
                    DateTime ts = DateTime.Now;
                    string logFileName = OBLogPath;

                    // Tags entries written from a secondary AppDomain so they can be told apart in
                    // the shared file.
                    if (!AppDomain.CurrentDomain.IsDefaultAppDomain())
                        logItem = logItem + " - \t{AppDomain:" + AppDomain.CurrentDomain.FriendlyName + "}";

                    // For example, severity 2 and heading "Init" give "2 -\t<user> -\t<date>
                    // <time> -\tInit -\t<message>".
                    string writableLogItem = 
                        severity + " -\t" +
                        Environment.UserName + " -\t" +
                        ts.ToShortDateString() + " " +
                        ts.ToLongTimeString() + " -\t" +
                        heading + " -\t" + 
                        logItem;

                    // get whether the log file already exist or not
                    // to determine if we need to fix the access right
                    bool exist = File.Exists(logFileName);

                    // Creates the file when missing, but not its folder; any I/O failure here is
                    // swallowed, so the entry is lost and no event is raised.
                    File.AppendAllText(logFileName, writableLogItem + Environment.NewLine);

                    // if the log file did not exist and hence is created in this process
                    // then set the proper access right
                    if(!exist)
                        SetAllUserAccessRights(logFileName);

                    // Runs inside the try, so an exception thrown by a Logged handler is swallowed
                    // and never reaches the caller of WriteOBLog.
                    OnLogged(new LoggedEventArgs(writableLogItem, heading, logItem, severity, ts));
                }
            }
            catch (Exception) { }
        }
        
        /// <summary>
        /// Set modify Access Right of the file to All User so that all process can access the log file.
        /// </summary>
        /// <remarks>
        /// We need this because the log is stored in Application Data folder (ProgramData) which is not
        /// accessible by all users by default.
        /// </remarks>
        /// <param name="path"></param>
        private static void SetAllUserAccessRights(String path)
        {
            try
            {
                // create identity object for All User in the current OS
                var usersId = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                var usersAccount = (NTAccount)usersId.Translate(typeof(NTAccount));

                // check whether the path is a file or folder
                var fileInfo = new FileInfo(path);
                // The path may also name a folder; a path that is neither gets no change.
                if (fileInfo.Exists)
                {
                    var fileSecurity = File.GetAccessControl(path);
                    fileSecurity.AddAccessRule(new FileSystemAccessRule(usersAccount, FileSystemRights.Modify, AccessControlType.Allow));
                    File.SetAccessControl(path, fileSecurity);
                }
                else
                {
                    var directoryInfo = new DirectoryInfo(path);
                    if (directoryInfo.Exists)
                    {
                        var directorySecurity = Directory.GetAccessControl(path);
                        directorySecurity.AddAccessRule(new FileSystemAccessRule(usersAccount, FileSystemRights.Modify, AccessControlType.Allow));
                        Directory.SetAccessControl(path, directorySecurity);
                    }
                }
            }
            catch (UnauthorizedAccessException unathorized)
            {
                Console.WriteLine("You do not have the authorisation to modify the following file: " + path + Environment.NewLine + unathorized);
            }
            catch (Exception) { }
        }
        
        static void OnLogged(LoggedEventArgs eventArgs)
        {
            // Copy to a local so an unsubscribe between the null check and the call cannot leave a
            // null handler.
            EventHandler<LoggedEventArgs> handler = Logged;
            if (handler != null)
            {
                // Sender is null because the logger is static.
                handler(null, eventArgs);
            }
        }
        #endregion
    }

    public class LoggedEventArgs : EventArgs
    {
        #region Properties
        public string FullMessage { get; set; }
        public string Heading { get; set; }
        public string Message { get; set; }
        public int Severity { get; set; }
        public DateTime Timestamp { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Leaves Heading, Message, Severity and Timestamp at their defaults.
        /// </summary>
        public LoggedEventArgs(string fullMessage)
        {
            this.FullMessage = fullMessage;
        }
        
        public LoggedEventArgs(string fullMessage, string heading, string message, int severity, DateTime timestamp)
        {
            this.FullMessage = fullMessage;
            this.Message = message;
            this.Severity = severity;
            this.Timestamp = timestamp;
            this.Heading = heading;
        }
        #endregion
    }
}
