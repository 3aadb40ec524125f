/*
 * Loads a project from an XML file and keeps its name, its directories, its decimal separator and
 * a list of sessions sorted by SessionIndex. openProject takes the working directory, root path
 * and name from the file path, then reads the root element's settings and sessions children. Each
 * session entry goes through addSession, which reuses any session that already has the same index,
 * and that session then loads its own file. The constructor subscribes the project to its own
 * PropertyChanged, so any setter that raises a change also sets DataChanged. The getPath methods
 * build folders under root path plus Name and create them on disk.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Threading;        // Required to access Current thread object and thread CultureInfo.
using System.Globalization;    // Required to access cultureinfo settings for thread.

using MIROLIX.Helpers;
using MIROLIX.Data;

namespace MIROLIX.TracerPlus
{
	[Serializable]
	public class MIROLIX_Project : System.ComponentModel.INotifyPropertyChanged
	{
        #region Constants
        /// <summary>
        /// Node names are matched against these with case-sensitive string Equals.
        /// </summary>
        public const string XML_ELE_PROJECT = "project";
        public const string XML_ELE_SETTINGS = "settings";
        public const string XML_ELE_SETTINGS_GENERAL = "general";
        public const string XML_ATTRIB_NAME = "name";
        public const string XML_ATTRIB_USES_USERDEFINED_TPCPROJ = "uses_userdefined_tpcproject";
        public const string XML_ELE_SESSIONS = "sessions";
        public const string XML_ELE_SKINS = "skins";
        public const string XML_ATTRIB_REGION = "region";
        public const string XML_ATTRIB_DECIMALSEPARATOR = "decimalseparator";

        private const string STR_PROJECT_FILEEXT = ".ptsproj";

        /// <summary>
        /// Subfolder chain used by the getPath methods: ProjectFiles, then SystemInfo, then System,
        /// Skins or Printers.
        /// </summary>
        public const string STR_FILESUBDIR_PROJECTFILES = "ProjectFiles";
        public const string STR_FILESUBDIR_DEPLOY_SYSTEMINFO = "SystemInfo";
        public const string STR_FILESUBDIR_DEPLOY_SYSTEMINFO_SYSTEM = "System";
        public const string STR_FILESUBDIR_DEPLOY_SYSTEMINFO_SKINS = "Skins";
        public const string STR_FILESUBDIR_SYSTEMINFO_PRINTERS = "Printers";

        #endregion

        #region CLASS MEMBERS

        #region Standard Member Variables

        private string m_sName;
        /// <summary>
        /// A null or empty value makes the matching getter fill it with the current directory.
        /// </summary>
        private string m_sProjectsRootPath;
        private string m_sWorkingDirectory;

        /// <summary>
        /// Written directly by openProject and by the property, with no PropertyChanged, so setting
        /// it never marks the project changed.
        /// </summary>
        private string m_sFilenameWithPath;

        /// <summary>
        /// Set by HandleProjectPropertyChanged on any raised change; here only the DataChanged
        /// setter can clear it.
        /// </summary>
        private bool m_bDataChanged;
        /// <summary>
        /// Starts true in the constructor; only the NeverSaved setter changes it.
        /// </summary>
        private bool m_bNeverSaved;

        /// <summary>
        /// Created on first read of ProgressNotifier.
        /// </summary>
        MIROLIX_ProgressNotifier m_pProgressNotifier;      // Object that fires event when progress is made.

        // Sessions list contains all XML sessions that has been opened into the project
        protected BindingList<MIROLIX_Session> m_aSessions;

        #endregion

        #endregion

        #region EVENTS and EVENT DELEGATES

        #region PropertyChanged Event Handler Instance
        /// <summary>
        /// 'Data Has Been Changed' event/delegate combo for handling
        /// to see if the data has been changed since last save.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. The constructor always attaches
        /// one, so every call here also sets DataChanged.
        /// </summary>
        protected void FirePropertyChanged(string sPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
            }
        }

        #endregion

        /// <summary>
        /// Ignores which property changed: any raised change marks the data as changed.
        /// </summary>
        public void HandleProjectPropertyChanged(
            object sender, PropertyChangedEventArgs e)
        {
            m_bDataChanged = true;
        }

        #endregion

        #region CLASS CONSTRUCTORS

		/// <summary>
		/// Marks the project unsaved, hooks its own change event, swaps the thread culture and
		/// records that culture's decimal separator.
		/// </summary>
		public MIROLIX_Project()
		{
			// NeverSaved raises no event, so DataChanged stays false after construction.
			NeverSaved = true;

			// Add a handler for the event to see if the data has been changed
			this.PropertyChanged +=
				new PropertyChangedEventHandler(HandleProjectPropertyChanged);

            // Builds a new CultureInfo from the current culture's name and copies in the current
            // NumberFormat before installing it. This affects every later culture-sensitive parse
            // or format on this thread, not only this object.
            string region_name = Thread.CurrentThread.CurrentCulture.Name;
            CultureInfo ci = new CultureInfo(region_name);
            ci.NumberFormat = Thread.CurrentThread.CurrentCulture.NumberFormat;
            Thread.CurrentThread.CurrentCulture = ci;
            try
            {
                // Written to the field rather than the property, so no event fires. If the read
                // throws, "." is used.
                m_sNumberDecimalSeparator =
                    Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            }
            catch (Exception)
            {
                m_sNumberDecimalSeparator = ".";
            }
        }


        #endregion

        #region CLASS PROPERTIES
        /// <summary>
        /// Raises the event only on an actual change, so assigning the same name does not mark the
        /// project changed.
        /// </summary>
        public string Name
        {
            get
            {
                return m_sName;
            }
            set
            {
                if (value != m_sName)
                {
                    m_sName = value;
                    FirePropertyChanged("Name");
                }
            }
        }


        public string FileNameWithPath
        {
            get
            {
                return m_sFilenameWithPath;
            }
            set
            {
                m_sFilenameWithPath = value;
            }
        }

        /// <summary>
        /// Starts as "." and the constructor replaces it with the thread culture's separator, for
        /// example "," for a culture that writes one and a half as 1,5.
        /// </summary>
        private string
            m_sNumberDecimalSeparator = ".";
        public string NumberDecimalSeparator
        {
            get
            {
                return m_sNumberDecimalSeparator;
            }
            set
            {
                if (value != m_sNumberDecimalSeparator)
                {
                    m_sNumberDecimalSeparator = value;
                    FirePropertyChanged("NumberDecimalSeparator");
                }
            }
        }

        public Boolean NeverSaved
        {
            get
            {
                return m_bNeverSaved;
            }
            set
            {
                m_bNeverSaved = value;
            }
        }

        public Boolean DataChanged
        {
            get
            {
                return m_bDataChanged;
            }
            set
            {
                m_bDataChanged = value;
            }
        }

        /// <summary>
        /// When the root path is empty, the getter assigns the current directory through the
        /// setter. That raises PropertyChanged, so a mere read can set DataChanged.
        /// </summary>
        public string ProjectsRootPath
        {
            get
            {
                if ((m_sProjectsRootPath == null) ||
                    (m_sProjectsRootPath.Length <= 0))
                {
                    ProjectsRootPath =
                        MIROLIX_GenHelper.MakeDirEndInSlash(Directory.GetCurrentDirectory());
                }
                return m_sProjectsRootPath;
            }
            set
            {
                if (value != m_sProjectsRootPath)
                {
                    m_sProjectsRootPath = value;
                    FirePropertyChanged("ProjectsRootPath");
                }
            }
        }


        /// <summary>
        /// Same lazy fill as ProjectsRootPath, with the same side effect of marking the data
        /// changed on a read.
        /// </summary>
        public string WorkingDirectory
        {
            get
            {
                if ((m_sWorkingDirectory == null) ||
                    (m_sWorkingDirectory.Length <= 0))
                {
                    WorkingDirectory =
                        MIROLIX_GenHelper.MakeDirEndInSlash(Directory.GetCurrentDirectory());
                }
                return m_sWorkingDirectory;
            }
            set
            {
                if (value != m_sWorkingDirectory)
                {
                    m_sWorkingDirectory = value;
                    FirePropertyChanged("WorkingDirectory");
                }
            }
        }


        /// <summary>
        /// Built once, and the same instance is returned on every later read.
        /// </summary>
        public MIROLIX_ProgressNotifier ProgressNotifier
        {
            get
            {
                if (m_pProgressNotifier == null)
                {
                    m_pProgressNotifier = new MIROLIX_ProgressNotifier();
                }
                return m_pProgressNotifier;
            }
        }

        /// <summary>
        /// A BindingList, so bound controls see inserts. It is created on first access.
        /// </summary>
        public BindingList<MIROLIX_Session> Sessions
        {
            get
            {
                if (m_aSessions == null)
                {
                    m_aSessions = new BindingList<MIROLIX_Session>();
                }
                return m_aSessions;
            }
        }

        #endregion

        #region Class Methods

        /// <summary>
        /// Returns the session callers should use from then on. If any session already has the same
        /// SessionIndex, that one is returned and pSessionToAdd is dropped. Otherwise pSessionToAdd
        /// is put before the first session with a greater index, which keeps the list ascending.
        /// Example: indexes [1, 3, 5] plus a new 4 gives [1, 3, 4, 5]; adding another 3 returns the
        /// existing 3. Entries with a missing index all read -1, so they collapse into one session.
        /// </summary>
        public MIROLIX_Session addSession(MIROLIX_Session pSessionToAdd)
        {
            foreach (MIROLIX_Session s in Sessions)
            {
                if (pSessionToAdd.SessionIndex == s.SessionIndex) return s;
            }
            if (!Sessions.Contains(pSessionToAdd))
            {
                // Insert in, in order
                Boolean bInserted = false;
                // Uses strict less-than; an equal index never reaches this loop because the first
                // loop has already returned.
                for (int i = 0; i < Sessions.Count; i++)
                {
                    if (pSessionToAdd.SessionIndex < Sessions[i].SessionIndex)
                    {
                        Sessions.Insert(i, pSessionToAdd);
                        bInserted = true;
                        break;
                    }
                }
                // No greater index was found, or the list is empty, so the session is appended at
                // the end.
                if (!bInserted)
                {
                    Sessions.Add(pSessionToAdd);
                }
            }
            return pSessionToAdd;
        }

        /// <summary>
        /// Linear search that returns the first session whose Name equals sName exactly
        /// (case-sensitive), or null when none matches.
        /// </summary>
        public MIROLIX_Session getSessionByName(string sName)
        {
            foreach (MIROLIX_Session s in Sessions)
            {
                if (s.Name == sName) return s;
            }
            return null;
        }
        #endregion

        #region File Functions
        /// <summary>
        /// Takes its values from the path. For C:\Projects\Demo\Demo.ptsproj, WorkingDirectory
        /// becomes C:\Projects\Demo without a trailing separator, ProjectsRootPath becomes
        /// C:\Projects and Name becomes Demo. These setters raise PropertyChanged, so DataChanged
        /// ends up true. Any exception from path handling, XML parsing or session loading is caught
        /// and only shown in a message box; values set before the failure stay in place.
        /// </summary>
        public void openProject(string sProjectFilename)
        {
            try
            {
                // Store the project path, project root dir, and
                // store the project name from the project filename
                WorkingDirectory = Path.GetDirectoryName(sProjectFilename);
                ProjectsRootPath = Path.GetDirectoryName(WorkingDirectory);
                Name = Path.GetFileNameWithoutExtension(sProjectFilename);
                m_sFilenameWithPath = sProjectFilename;

                XmlDocument xmlSource = new XmlDocument();
                // With a null XmlResolver the parser does not fetch external resources, such as a
                // DTD, that the file refers to.
                xmlSource.XmlResolver = null;
                xmlSource.Load(sProjectFilename);
                _loadXMLFromDocument(xmlSource);
            }
            catch
            {
                MessageBox.Show("Error loading: " + sProjectFilename);
            }
        }

        private void _loadXMLFromDocument(XmlDocument xmlSource)
        {
            XmlElement xmlRoot = xmlSource.DocumentElement;

            _readXML(xmlRoot);
        }

        /// <summary>
        /// Only direct children of the root are read. Any element not named settings or sessions is
        /// ignored, and children are handled in file order.
        /// </summary>
        private void _readXML(System.Xml.XmlNode xmlSource)
        {
            foreach (XmlNode n in xmlSource.ChildNodes)
            {
                if (n.Name.Equals(XML_ELE_SETTINGS))
                {
                    _readElement_Settings(n);
                }
                else if (n.Name.Equals(XML_ELE_SESSIONS))
                {
                    _readElement_Sessions_ProjectFile(n);
                }
            }
        }

        private void _readElement_Settings(XmlNode xmlSource)
        {
            foreach (XmlNode n in xmlSource.ChildNodes)
            {
                if (n.Name.Equals(XML_ELE_SETTINGS_GENERAL))
                {
                    _readElement_Settings_General(n);
                }
            }
        }


        private void _readElement_Settings_General(XmlNode xmlSource)
        {
            // Passes the current Name, taken from the file name, as the fallback, so the attribute
            // overrides it only when it is present.
            Name = MIROLIX_XmlHelper.AttributeAsString(xmlSource, XML_ATTRIB_NAME, Name);
        }

        /// <summary>
        /// Each child becomes a session that holds only its index. A repeated index resolves to the
        /// existing session, and no session file is loaded here.
        /// </summary>
        private void _readElement_Sessions_ImportFile(XmlNode xmlSource)
        {
            // Import File:
            // Load sessions from a list of filenames that can be provided
            // by the user. The filenames will have no path information.
            // Check to see if this session has already been loaded. 
            // If not, load it up.
            foreach (XmlNode SessionNode in xmlSource.ChildNodes)
            {
                MIROLIX_Session NewSession = new MIROLIX_Session();
                NewSession.SessionIndex =
                    MIROLIX_XmlHelper.AttributeAsInt(SessionNode, "index", -1);
                NewSession = addSession(NewSession);
            }
        }


        /// <summary>
        /// For each child, reads the index and filename, picks the session through addSession, then
        /// sets its directory and loads its file. For a repeated index the existing session gets
        /// its directory reset and reloads from this entry.
        /// </summary>
        private void _readElement_Sessions_ProjectFile(XmlNode xmlSource)
        {
            string sSessionFilename = null;
            string sSessionPath = null;

            // Project File:
            // Load sessions from a list of filenames that are provided
            // in this project file. Check to see if this session has
            // already been loaded. If not, load it up.
            foreach (XmlNode SessionNode in xmlSource.ChildNodes)
            {
                MIROLIX_Session NewSession = new MIROLIX_Session();
                NewSession.SessionIndex =
                    MIROLIX_XmlHelper.AttributeAsInt(SessionNode, "index", -1);
                sSessionFilename = MIROLIX_XmlHelper.AttributeAsString(SessionNode, "filename", "");
                sSessionPath =
                    MIROLIX_GenHelper.MakeDirEndInSlash(Path.GetDirectoryName(sSessionFilename));
                // Null, empty and a lone backslash are all treated as no directory. In that case
                // the session falls back to ProjectFiles\SystemInfo\System under the project
                // folder, and that folder is created if needed.
                if ((sSessionPath == null) ||
                    (sSessionPath.Length <= 0) ||
                    (sSessionPath.Equals("\\")))
                {
                    // A path is not provided in the filename, 
                    // so use the project's system path for this session file
                    sSessionPath = getPath_ProjectFilesSystem();
                }
                NewSession = addSession(NewSession);
                NewSession.WorkingDirectory = sSessionPath;
                // Only the file-name part is appended to the chosen directory, so the entry's own
                // directory counts only through sSessionPath.
                NewSession.loadSessionFromFile(
                    sSessionPath + Path.GetFileName(sSessionFilename));
            }
        }
        #endregion

        #region Project File/Dir Related Functions

        /// <summary>
        /// Builds the root path plus Name, ending in a separator, and creates it. If creation fails
        /// it shows a message and returns null, so callers must handle null. After openProject,
        /// this rebuilds the working directory only when the folder name matches the project name.
        /// </summary>
        public string getPath_ProjectFile()
        {
            // This one uses the project root path
            string sProjectPath =
                MIROLIX_GenHelper.MakeDirEndInSlash(MIROLIX_GenHelper.MakeDirEndInSlash(ProjectsRootPath) + Name);
            try
            {
                Directory.CreateDirectory(sProjectPath);
            }
            catch
            {
                MessageBox.Show("Invalid Project path");
                return null;
            }
            return sProjectPath;
        }

        /// <summary>
        /// Uses the same base as getPath_ProjectFile plus ProjectFiles, but has no try block, so a
        /// failure to create the folder propagates. Inside openProject that exception is caught by
        /// openProject's handler.
        /// </summary>
        public string getPath_ProjectFilesRoot()
        {
            // This one uses the project root path
            string sProjectPath =
                MIROLIX_GenHelper.MakeDirEndInSlash(MIROLIX_GenHelper.MakeDirEndInSlash(ProjectsRootPath) + Name);
            string sProjectFilesPath =
                MIROLIX_GenHelper.MakeDirEndInSlash(sProjectPath + STR_FILESUBDIR_PROJECTFILES);
            Directory.CreateDirectory(sProjectFilesPath);
            return sProjectFilesPath;
        }

        /// <summary>
        /// Re-creates the whole chain on every call. Directory.CreateDirectory makes any missing
        /// parent folders and leaves existing ones alone.
        /// </summary>
        public string getPath_ProjectFilesSystem()
        {
            string sSystemInfoPath =
                MIROLIX_GenHelper.MakeDirEndInSlash(getPath_ProjectFilesRoot() + STR_FILESUBDIR_DEPLOY_SYSTEMINFO);
            string sSystemPath =
                MIROLIX_GenHelper.MakeDirEndInSlash(sSystemInfoPath + STR_FILESUBDIR_DEPLOY_SYSTEMINFO_SYSTEM);
            Directory.CreateDirectory(sSystemPath);
            return sSystemPath;
        }

        /// <summary>
        /// Same chain as the System path, ending in Skins instead.
        /// </summary>
        public string getPath_ProjectFilesSkins()
        {
            string sSystemInfoPath =
                MIROLIX_GenHelper.MakeDirEndInSlash(getPath_ProjectFilesRoot() + STR_FILESUBDIR_DEPLOY_SYSTEMINFO);
            string sSkinsPath =
                MIROLIX_GenHelper.MakeDirEndInSlash(sSystemInfoPath + STR_FILESUBDIR_DEPLOY_SYSTEMINFO_SKINS);
            Directory.CreateDirectory(sSkinsPath);
            return sSkinsPath;
        }

        /// <summary>
        /// Same chain again, ending in Printers.
        /// </summary>
        public string getPath_ProjectFilesPrinters()
        {
            string sSystemInfoPath =
                MIROLIX_GenHelper.MakeDirEndInSlash(getPath_ProjectFilesRoot() + STR_FILESUBDIR_DEPLOY_SYSTEMINFO);
            string sPrintersPath =
                MIROLIX_GenHelper.MakeDirEndInSlash(sSystemInfoPath + STR_FILESUBDIR_SYSTEMINFO_PRINTERS);
            Directory.CreateDirectory(sPrintersPath);
            return sPrintersPath;
        }

        #endregion
    }

}
