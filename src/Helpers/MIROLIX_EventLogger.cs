using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace MIROLIX.Helpers
{
    /// <summary>
    /// Summary description for MIROLIX_EventLogger.
    /// Logging and Debug messages to a log file.
    /// </summary>
    public class MIROLIX_EventLogger
    {
        #region Declarations
        /// <summary>
        /// Size threshold for rotation: 1048576 bytes is 1024 × 1024, one megabyte. The file is
        /// renamed only after its length goes past this, so a rotated file ends slightly above it,
        /// by up to the last message written.
        /// </summary>
        private static long LONG_MEGABYTES  = 1048576;                        //Divide by 1048576 to give megabytes
        /// <summary>
        /// Inserted between the base filename and ".txt" when the log is rotated, so each renamed
        /// file carries the time of its rotation.
        /// </summary>
        private static string DATETIME_FORMAT = @"_yyyy.MM.dd-HH.mm.ss_";
        private eMIROLIX_SSLoggingLevel m_eLoggingLevel = eMIROLIX_SSLoggingLevel.Verbose;
        private TextWriterTraceListener m_pTraceListener = null;
        private FileStream              m_pFileStream = null;
        private string                  m_sCurrentVersion = null;  
        private string                  m_sLogFilename = null;
        /// <summary>
        /// {0} takes MajorVersion, so version 1.2.5 logs to "tpc1_eventlog.txt" and all builds with
        /// the same major version share one file.
        /// </summary>
        private static string           STR_EVENTLOG_FILENAME = "tpc{0}_eventlog.txt";
        private string                  m_sLogFilepath = null;
        /// <summary>
        /// Serializes this logger's writes to listeners that report themselves as not thread safe.
        /// </summary>
        private object                  m_lEventLoggerLock = new object();
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        public void FirePropertyChanged(string sPropertyName)
        {
            if (null != PropertyChanged)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
            }
        }

        #region Property Declarations
        /// <summary>
        /// Logging level this instance is set to.
        /// </summary>
        /// <value>Logging level</value>
        public eMIROLIX_SSLoggingLevel LoggingLevel
        {
            get { return m_eLoggingLevel; }
            set
            {
                if (value != m_eLoggingLevel)
                {
                    m_eLoggingLevel = value;
                    FirePropertyChanged("LoggingLevel");
                    // Goes through _logMessage directly, skipping the Off check and the level
                    // filter, so a level change is recorded even when the new level is Off.
                    _logMessage("Logging level changed to: " + LoggingLevel.ToString());
                }
            }
        }

        /// <summary>
        /// Singleton tracelistener object that points toward the file.
        /// </summary>
        /// <value>Text Trace Object</value>
        public TextWriterTraceListener TraceListener
        {
            get
            {
                // Created only once a file stream could be opened; until then this returns null.
                // The listener joins the process-wide Trace.Listeners, so every Trace call in the
                // program also reaches the log file, and AutoFlush is switched on for all
                // listeners.
                // Made under the logger's lock, so two threads logging at once register one.
                lock (m_lEventLoggerLock)
                {
                    if ((m_pTraceListener == null) && (LogFileStream != null))
                    {
                        m_pTraceListener = new TextWriterTraceListener(LogFileStream);
                        Trace.Listeners.Add(m_pTraceListener);
                        Trace.AutoFlush = true;
                    }
                }
                return m_pTraceListener;
            }
        }

        /// <summary>
        /// Default Log Filestream
        /// </summary>
        /// <value>Filestream to store debug/additional messages</value>
        public FileStream LogFileStream
        {
            get
            {
                try
                {
                    if (m_pFileStream == null)
                    {
                        // Opened for append with FileShare.ReadWrite so the file can be read or
                        // written elsewhere while in use. Any failure to open is swallowed and
                        // null is returned; the next access tries again.
                        m_pFileStream = new FileStream(LogFilenameWithPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    }
                }
                catch { }                     
                 finally { }
                return m_pFileStream;
            }
        }

        /// <summary>
        /// Default logfile filename with the path attached.
        /// </summary>
        /// <value>Log file filename with absolute path</value>
        public string LogFilenameWithPath
        {
            // Plain concatenation: a LogFilepath given through the setter must end in a directory
            // separator, or the filename is joined onto the last folder name.
            get { return LogFilepath + LogFilename; }
        }

        /// <summary>
        /// Default Log Filename.  
        /// </summary>
        /// <value>Default log filename</value>
        public string LogFilename
        {
            get
            {
                if (m_sLogFilename == null)
                {
                    m_sLogFilename = String.Format(STR_EVENTLOG_FILENAME, MajorVersion);
                }
                return m_sLogFilename;
            }
            set
            {
                // Only later opens, size checks and renames use the new name; a stream that is
                // already open keeps writing to the old file.
                if (value != m_sLogFilename)
                {
                    m_sLogFilename = value;
                    FirePropertyChanged("LogFilename");
                }
            }
        }

        /// <summary>
        /// Default Log Filename Path.  
        /// </summary>
        /// <value>Default log filename</value>
        public string LogFilepath
        {
            get
            {
                if (m_sLogFilepath == null)
                {
                    m_sLogFilepath = AppDomain.CurrentDomain.BaseDirectory;
                    m_sLogFilepath = MIROLIX_GenHelper.MakeDirEndInSlash(m_sLogFilepath);
                }
                return m_sLogFilepath;
            }
            set
            {
                // Same as LogFilename: an already open stream keeps its old location.
                if (value != m_sLogFilepath)
                {
                    m_sLogFilepath = value;
                    FirePropertyChanged("LogFilepath");
                }
            }
        }

        /// <summary>
        /// Current Version.
        /// </summary>
        /// <value>Extracts the current version from the assembly</value>
        public string CurrentVersion
        {
            get
            {
                if (m_sCurrentVersion == null)
                {
                    // System.Version throws unless ProductVersion is a numeric version of two to
                    // four parts. The normalized string is cached for all later messages.
                    System.Version version = new System.Version(Application.ProductVersion);
                    m_sCurrentVersion = version.ToString();                    
                }
                return m_sCurrentVersion;
            }
        }

        /// <summary>
        /// Major Version only.  ie if the CurrentVersion is 1.2.5, then this property returns simply 1.
        /// </summary>
        /// <value>Extracts the major version from the assembly</value>
        public string MajorVersion
        {
            // Everything before the first dot: "1.2.5" gives "1". Version.ToString always has at
            // least two parts, so the dot is always present.
            get { return CurrentVersion.Substring(0, CurrentVersion.IndexOf(".")); }
        }

        /// <summary>
        /// Gets the FileInfo object of the trace listener
        /// </summary>
        /// <value>Fileinfo object</value>
        public FileInfo LogFileInfo
        {
            get { return new FileInfo(LogFilenameWithPath); }
        }
        #endregion

        #region Public Member Functions

        /// <summary>
        /// Logs a message to the default log file.
        /// </summary>
        /// <param name="msg">Message to Log</param>
        public void logMessage(string sMsg, eMIROLIX_SSLoggingLevel eMsgLevel)
        {
            try
            {
                // Off suppresses everything and is checked before the level comparison.
                if (LoggingLevel == eMIROLIX_SSLoggingLevel.Off)
                {
                    return;
                }
                // A message passes when its level value is not greater than the current level, so
                // filtering depends on the enum's declared order.
                if (eMsgLevel <= LoggingLevel)
                {
                    // Layout: "[MM-dd-yy|HH:mm:ss.fff - <version> - <level>]: <message>". The
                    // surrounding catch keeps any logging failure from reaching the caller.
                    string message = "[" + DateTime.Now.ToString("MM-dd-yy|HH:mm:ss.fff") + " - " + CurrentVersion + " - " + eMsgLevel.ToString() +  "]: " + sMsg;
                    _logMessage(message);
                }                
            }
            catch { }
            finally { }
        }

        private void _logMessage(string sMessage)
        {
            string fullFilename = null;
            try
            {
                // Reading TraceListener creates and registers the file listener on first use and
                // after each rotation, so the loop below writes this message to the file as well.
                TextWriterTraceListener pFileListener = TraceListener;

                // Go through and write all the message to any listeners we have attached to the 
                // static Trace component of .NET
                foreach (TraceListener trace in Trace.Listeners)
                {
                    // A listener that fails, such as one closed by a rotation on another thread,
                    // does not keep the message from the others or skip the size check below.
                    try
                    {
                        if (trace != null)
                        {
                            // Thread-safe listeners are written directly. The others are written under
                            // m_lEventLoggerLock with Trace.UseGlobalLock switched on for the write;
                            // the lock only orders callers of this logger.
                            if (trace.IsThreadSafe)
                            {
                                trace.WriteLine(sMessage);
                                trace.Flush();
                            }
                            else
                            {
                                // Because some trace components are not thread safe, we have to lock and handle a 
                                // trace use that is not multi-threaded.
                                lock (m_lEventLoggerLock)
                                {
                                    Trace.UseGlobalLock = true;
                                    trace.WriteLine(sMessage);
                                    trace.Flush();
                                    // UseGlobalLock is process-wide, and after each such write it is
                                    // left false whatever it was before.
                                    Trace.UseGlobalLock = false;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    { }
                }

                if (pFileListener != null)
                {
                    pFileListener.Flush();
                }

                // If we exceed the size limit, then rename the current file to the next available file
                if (LogFileInfo.Length > LONG_MEGABYTES)
                {
                    // Only this logger's file listener is closed; the listeners of other loggers
                    // and components go on working.
                    pFileListener.Close();

                    fullFilename = LogFilepath + Path.GetFileNameWithoutExtension(LogFilename) + DateTime.Now.ToString(DATETIME_FORMAT) + ".txt";

                    // The stream must be closed before File.Move, because the rename fails while
                    // this process still holds the file open.
                    LogFileStream.Close();
                    // Clearing both fields makes the next access open a new file under the
                    // original name and register a new listener, even when the rename fails.
                    m_pFileStream = null;
                    m_pTraceListener = null;
                    System.IO.File.Move(LogFilenameWithPath, fullFilename);
                }
            }
            catch (Exception)
            { }            
        }

        /// <summary>
        /// Records an exception that was just thrown.  Stack trace is dumped to the 
        /// log to help with debugging.
        /// </summary>
        /// <param name="e">Exception to log</param>
        /// <param name="sComment">A Comment to associate with the exception.  Can be null.</param>
        public void logException(Exception e, string sComment)
        {
            if (LoggingLevel == eMIROLIX_SSLoggingLevel.Off)
            {
                return;
            }

            // e must not be null; it is dereferenced outside any try block.
            string message = "**Exception received: " + e.Message;
            message += System.Environment.NewLine;
            message += "Stack Trace:";
            message += System.Environment.NewLine;
            message += e.StackTrace;
            message += System.Environment.NewLine;
            // A null or empty comment adds no "Comment:" line.
            if ((sComment != null) && (sComment.Length > 0))
            {
                message += "Comment: " + sComment;
            }
            message += System.Environment.NewLine;
            logMessage(message, eMIROLIX_SSLoggingLevel.CriticalError);
        }
        
        /// <summary>
        /// Logs the exception by writing a string to the log file that contains
        /// the exception message and stack trace.
        /// </summary>
        /// <param name="e">Exception that was thrown</param>
        public void logException(Exception e)
        {
            // The default text is non-empty, so this overload always writes a "Comment:" line.
            logException(e, "(no additional detail)");
        }
        #endregion

        #region XML Methods

        /// <summary>
        /// Writes the log settings to an XML writer.
        /// </summary>
        /// <param name="pXMLWriter">Writer to write the log settings to.</param>
        public void toXml(XmlTextWriter pXMLWriter)
        {
            if (pXMLWriter == null)
            {
                return;
            }
            // Writes <log level="..."><path>...</path></log>.
            pXMLWriter.WriteStartElement(XML_NODE_LOG);
            pXMLWriter.WriteAttributeString(XML_ATTRIB_LOGLEVEL, LoggingLevel.ToString());
            pXMLWriter.WriteElementString(XML_NODE_LOGFILEPATH, LogFilepath);
            pXMLWriter.WriteEndElement();
        }

        /// <summary>
        /// Loads the log from and XMLnode
        /// </summary>
        /// <param name="xmlLog">xml node holding log information.</param>
        public void fromXml(XmlNode xmlLog)
        {
            if (xmlLog == null)
            {
                return;
            }
            // Only the level is read back; the path element written by toXml is not applied here.
            // Info is passed as the fallback value. Assigning LoggingLevel logs the change when it
            // differs.
            LoggingLevel = (eMIROLIX_SSLoggingLevel)MIROLIX_XmlHelper.AttributeAsEnum(xmlLog, XML_ATTRIB_LOGLEVEL, typeof(eMIROLIX_SSLoggingLevel), eMIROLIX_SSLoggingLevel.Info);
        }

        public static string XML_NODE_LOG = "log";
        private static string XML_NODE_LOGFILEPATH = "path";
        private static string XML_ATTRIB_LOGLEVEL = "level";
        
        #endregion
    }
}
