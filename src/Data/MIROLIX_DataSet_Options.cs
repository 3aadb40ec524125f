using System;
using System.Xml;
using System.Windows.Forms;
using MIROLIX.Helpers;
using System.ComponentModel;

namespace MIROLIX.Data
{
    /**
     * Base class for MIROLIX_DataSet data where Options need to be preserved by a given data set.
     * ***/
    public class MIROLIX_DataSet_Options : INotifyPropertyChanged
    {
        private String m_sBinaryDataFolder;
        protected BindingList<MIROLIX_Alert> m_aAlerts;

        private string XML_ELE_OPTIONS = "options";
        protected string XML_ELEM_BINFOLDERPATH = "binfolderpath";

        #region Constructors
        public MIROLIX_DataSet_Options() { }
        #endregion Constructors

        #region INotifyPropertyChanged Members
        // Generic events to go along with INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged;

        // Call this to fire the change events
        public void FirePropertyChanged(string sPropertyName) {
            // Fire our own event handler (if set) when a property changes
            if (PropertyChanged != null) {
                // A throwing handler is swallowed so the property setter still completes. Handlers
                // after it in the invocation list are not called.
                try {
                    // Call it so we can catch it if it's called and allow a given property
                    // to throw an exception during validation...
                    PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
                } catch {
                    // Allow property setting to throw exceptions
                } // try-catch
            }
        }
        #endregion INotifyPropertyChanged Members

        /**
         * Needs to be the same for a given data set type
         * 
         * ***/
        public virtual String Bin_Data_Subfolder { get { return ""; } }

        /**
         * Used to set the binary data folder if needed
         * ***/
        public String BinaryDataFolder {
            get {
                // Null and empty both fall back to the default. The default is stored in the field
                // without firing PropertyChanged.
                if (m_sBinaryDataFolder == null || m_sBinaryDataFolder.Length <= 0) {
                    // Find the bin folder - first check the primary place where this app would be
                    String sBaseDirPath = AppDomain.CurrentDomain.BaseDirectory;
                    m_sBinaryDataFolder = MIROLIX_GenHelper.MakeDirEndInSlash(sBaseDirPath) + "Bin";
                }

                // Every read goes through MakeDirEndInSlash, so the stored and returned values can
                // differ. The setter compares against the stored one.
                return MIROLIX_GenHelper.MakeDirEndInSlash(m_sBinaryDataFolder);
            }
            // Setting null or "" is accepted, and the next read rebuilds the default folder.
            set {
                // Setting the binary data folder should be the same
                //  in the DS even if the data isn't stored all in the dataset
                if (value != m_sBinaryDataFolder) {
                    m_sBinaryDataFolder = value;
                    FirePropertyChanged("BinaryDataFolder");
                }
            }
        }

        // Need to be able to show a viewer which edits/allows changes to options.
        public virtual DialogResult showViewer() { return DialogResult.Ignore; }

        /// <summary>
        /// Never initialized here, so Alerts is null until something assigns it.
        /// </summary>
        public BindingList<MIROLIX_Alert> Alerts {
            get { return m_aAlerts; }
            set { m_aAlerts = value; }
        }

        // If we write the options to a file
        public virtual void toXml(XmlWriter pXmlDest) {
            pXmlDest.WriteStartElement(XML_ELE_OPTIONS);

            // Writes the resolved folder, so an unset value is saved as the default path.
            pXmlDest.WriteElementString(XML_ELEM_BINFOLDERPATH, this.BinaryDataFolder);

            pXmlDest.WriteEndElement();
        } // toXml

        // If we load the options from a file
        public virtual void fromXml(XmlNode xmlNode) {
            foreach (XmlNode xmlNodeChild in xmlNode.ChildNodes) {
                // Matching is case-sensitive and covers direct children only. If several children
                // match, the last one wins.
                if (xmlNodeChild.Name.Equals(XML_ELEM_BINFOLDERPATH))
                    this.BinaryDataFolder = xmlNodeChild.InnerText;
            }
        } // fromXml
    }
}
