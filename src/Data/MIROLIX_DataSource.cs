using System;
using System.Text;
using System.ComponentModel;
using MIROLIX.Helpers;
using TP_Connect.OEM;
using System.Xml;

namespace MIROLIX.Data
{
    /// <summary>
    /// This enpacpsulates a query to a data source
    /// </summary>
    public class MIROLIX_DataSource : INotifyPropertyChanged
    {
        /// <summary>
        /// Each string becomes bytes through UTF-16, two bytes per char, so four chars give the
        /// eight bytes DES takes for key and IV. Changing either string stops every stored
        /// Password_Encrypted from decrypting.
        /// </summary>
        private const String DES_CIPHER_KEY = "KEY0";
        private const String DES_CIPHER_IV = "IV00";

        protected String m_sName = "";
        protected String m_sUsername = "";
        protected String m_sPassword = "";
        private Boolean m_bDataChanged = false;
        protected IPTS_LicenseMgr_AddClients m_pIAppLicenseMgr;
        protected MIROLIX_DataProvider m_pDataProvider;
        // Used to keep track of whether or not
        //  we need to change our connection strings.
        protected Boolean m_bConnectionParamsChanged = true;

        // The index of a given dsn provider...
        protected int m_nDsnIndex = 0;

        // The list of data sets in this data source
        protected BindingList<MIROLIX_DataSet> m_aAvailableDataSets;

        private Boolean m_bIsConnected = false;
        protected bool m_bDataSetListRefreshed = false;
        MIROLIX_EventLogger m_pEventLogger;

        // Rules used to limit dataset choices to ones that are based on this dataprovider
        MIROLIX_DSNFilter m_pDataSetFilter;

        #region Constructors

        public MIROLIX_DataSource() {
            PropertyChanged += new PropertyChangedEventHandler(_handlePropertyChanged);
        } // contrsuctor

        public MIROLIX_DataSource(MIROLIX_DataProvider pDataProvider) {
            // Runs before the handler below is attached, so no subscriber exists yet and
            // m_bDataChanged stays false.
            DataProvider = pDataProvider;
            PropertyChanged += new PropertyChangedEventHandler(_handlePropertyChanged);
        }
        #endregion Constructors

        #region Generic Events
        public event CollectionChangeEventHandler CollectionChanged;
        /// <summary>
        /// The args are rebuilt from ccevent's Action and pCollection, so any element carried in
        /// ccevent is dropped.
        /// </summary>
        protected void FireCollectionChanged(CollectionChangeEventArgs ccevent, Object pCollection) {
            // Fire our own event handler (if set) when a property changes
            if (CollectionChanged != null) {
                CollectionChanged(this, new CollectionChangeEventArgs(ccevent.Action, pCollection));
            } // if
        }
        #endregion Generic Events

        #region INotifyPropertyChanged Members
        // Generic events to go along with INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged;

        // Call this to fire the change events
        public void FirePropertyChanged(string sPropertyName) {
            // Fire our own event handler (if set) when a property changes
            if (PropertyChanged != null) {
                // A handler exception is swallowed so the setter still completes. Handlers after
                // it in the invocation list are skipped.
                try {
                    // Call it so we can catch it if it's called and
                    //  we don't have to count on the class calling it
                    PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
                } catch { } // allow changes to throw exceptions

                // If a property changed...
                m_bDataChanged = true;
            }
        }
        #endregion INotifyPropertyChanged Members

        public IPTS_LicenseMgr_AddClients IAppLicenseMgr {
            get { return m_pIAppLicenseMgr; }
            set {
                if (value != m_pIAppLicenseMgr) {
                    m_pIAppLicenseMgr = value;
                    // Raising this triggers _handlePropertyChanged, which pushes the new manager
                    // to every data set currently in the list.
                    FirePropertyChanged("IAppLicenseMgr");
                } // if
            } // set
        }

        public Boolean DataSetListRefreshed {
            get { return m_bDataSetListRefreshed; }
            set { m_bDataSetListRefreshed = value; }
        } // DataSetListRefreshed

        public MIROLIX_DataProvider DataProvider {
            get { return m_pDataProvider; }
            set {
                if (value != m_pDataProvider) {
                    m_pDataProvider = value;
                    FirePropertyChanged("DataProvider");
                } // if
            } // set
        } // DataProvider

        public MIROLIX_DSNFilter DataSetFilter {
            get { return m_pDataSetFilter; }
            set { m_pDataSetFilter = value; }
        }

        public MIROLIX_EventLogger EventLogger {
            get {
                // Created lazily, so assigning null makes the next read create a fresh logger.
                if (m_pEventLogger == null) {
                    m_pEventLogger = new MIROLIX_EventLogger();
                } // if
                return m_pEventLogger;
            } // get
            set {
                m_pEventLogger = value;
            }// set
        } // EventLogger

        /**
         * Our identifier for the query - can be used by the owner/data set controllers...
         * **/
        public String Name {
            get { return m_sName; }
            set {
                if (value != m_sName) {
                    m_sName = value;
                    m_bConnectionParamsChanged = true;
                    FirePropertyChanged("Name");
                }
            }
        }

        /**
         * Index into the dsn provider
         * **/
        public int DsnIndex {
            get { return m_nDsnIndex; }
            set {
                if (value != m_nDsnIndex) {
                    m_nDsnIndex = value;
                    FirePropertyChanged("DsnIndex");
                }
            }
        }

        public String Username {
            get { return m_sUsername; }
            set {
                if (value != m_sUsername) {
                    m_sUsername = value;
                    m_bConnectionParamsChanged = true;
                    FirePropertyChanged("Username");
                }
            }
        }

        public String Password {
            get { return m_sPassword; }
            set {
                if (value != m_sPassword) {
                    m_sPassword = value;
                    m_bConnectionParamsChanged = true;
                    FirePropertyChanged("Password");
                }
            }
        }

        /// <summary>
        /// Provides access to the encryped version of a password.  This is used when
        /// storing sensitive data in a given file.  An 'unencrypted' password
        /// isn't really unencrypted, as anyone who knows this string could
        /// cut and paste the string to decrypt the password, but it is obfuscation
        /// to keep prying eyes from directly seeing Username and password combinations
        /// </summary>
        public String Password_Encrypted {
            // Sizes with DES's eight-byte blocks and default padding: a three-char password is 6
            // bytes, padded to 8, giving 12 Base64 chars. A four-char password is 8 bytes and gets
            // a full padding block, giving 16 bytes and 24 chars.
            get {
                try {
                    // Null or empty gives "" rather than an encrypted empty string. Any failure
                    // below also gives "", so the getter never returns null.
                    if (Password == null || Password == "")
                        return "";

                    // get unencrypted into bytes...
                    byte[] abUnencrypted;
                    abUnencrypted = new System.Text.UnicodeEncoding().GetBytes(Password);

                    System.Security.Cryptography.SymmetricAlgorithm cryp = System.Security.Cryptography.DES.Create();

                    System.IO.MemoryStream msEncrypted = new System.IO.MemoryStream();
                    System.Security.Cryptography.CryptoStream csEncrypted =
                        new System.Security.Cryptography.CryptoStream(msEncrypted,
                            cryp.CreateEncryptor(new System.Text.UnicodeEncoding().GetBytes(DES_CIPHER_KEY),
                                new System.Text.UnicodeEncoding().GetBytes(DES_CIPHER_IV)),
                            System.Security.Cryptography.CryptoStreamMode.Write);
                    csEncrypted.Write(abUnencrypted, 0, abUnencrypted.Length);
                    // Closing the CryptoStream flushes the final padded block into msEncrypted, so
                    // ToArray must come after it.
                    csEncrypted.Close();

                    byte[] EncryptedBytes = msEncrypted.ToArray();
                    msEncrypted.Close();

                    // get an array of encrypted bytes converted into a base64 string...
                    return Convert.ToBase64String(EncryptedBytes);
                } catch {
                    return "";
                } // try/catch
            } // get
            set {
                try {
                    // An empty value leaves the current Password unchanged. fromXml relies on this
                    // when the attribute is missing.
                    if (value == null || value == "") {
                        return;
                    }

                    byte[] bytEncryptedData = Convert.FromBase64String(value);

                    System.Security.Cryptography.SymmetricAlgorithm cryp = System.Security.Cryptography.DES.Create();
                    System.IO.MemoryStream msEncrypted = new System.IO.MemoryStream(bytEncryptedData);
                    System.Security.Cryptography.CryptoStream csEncrypted =
                        new System.Security.Cryptography.CryptoStream(msEncrypted,
                            cryp.CreateDecryptor(new System.Text.UnicodeEncoding().GetBytes(DES_CIPHER_KEY), new System.Text.UnicodeEncoding().GetBytes(DES_CIPHER_IV)),
                            System.Security.Cryptography.CryptoStreamMode.Read);

                    // Sized to the ciphertext, which is never shorter than the plaintext, so the
                    // unused tail stays zero.
                    byte[] bytDecrypted = new byte[bytEncryptedData.Length];

                    csEncrypted.Read(bytDecrypted, 0, bytEncryptedData.Length);
                    csEncrypted.Close();
                    msEncrypted.Close();

                    String sDecrypted = new System.Text.UnicodeEncoding().GetString(bytDecrypted);

                    // Strips the zero chars left by the unused tail of the buffer.
                    Password = sDecrypted.Replace("\0", "");
                } catch {
                    // Bad Base64, a wrong key or corrupt data all end as an empty password rather
                    // than an exception.
                    Password = "";
                }
            } // set
        } // Password_Encrypted

        /// <summary>
        /// The available data sets from this dsn source...
        /// </summary>
        public BindingList<MIROLIX_DataSet> AvailableDataSets {
            get {
                // Created on first access, so the property never returns null.
                if (m_aAvailableDataSets == null)
                    m_aAvailableDataSets = new BindingList<MIROLIX_DataSet>();

                return m_aAvailableDataSets;
            } // get
        } // AvailableDataSets

        public Boolean IsConnected {
            get { return m_bIsConnected; }
            set {
                if (value != m_bIsConnected) {
                    m_bIsConnected = value;
                    FirePropertyChanged("IsConnected");
                }
            }
        } // IsConnected

        #region Methods

        /// <summary>
        /// Used to open a base data connection - if not set. 
        /// </summary>
        /// <returns></returns>
        public virtual Boolean openConnection() {
            // The base versions always throw, so a subclass must override both openConnection and
            // closeConnection.
            throw new Exception("This method must be overridden");
        }

        /// <summary>
        /// Used to close a base data connection - if not set. 
        /// </summary>
        public virtual void closeConnection() {
            throw new Exception("This method must be overridden");
        }

        /// <summary>
        /// If the datasource can be made from in memory dataset 
        /// schemas, this will let the system do it.
        /// It is an optional operation and will not be implemented
        /// by all datasources...
        /// </summary>
        /// <param name="pDS">A data source to set our schema from</param>
        public virtual void setSchemaFromInMemoryDataSource(MIROLIX_DataSource pDS) {
            // Not supported...
        }

        /// <summary>
        /// Contains uses the item's Equals, so a duplicate returns silently with no
        /// CollectionChanged event. The added set is not given IAppLicenseMgr here.
        /// </summary>
        public void addDataSet(MIROLIX_DataSet pDataSetToAdd) {
            // Make sure it's not there already before we try to add it
            if (AvailableDataSets.Contains(pDataSetToAdd))
                return;

            AvailableDataSets.Add(pDataSetToAdd);
            FireCollectionChanged(new CollectionChangeEventArgs(CollectionChangeAction.Add, AvailableDataSets),
                AvailableDataSets);
        }

        /// <summary>
        /// Retrieves MIROLIX_DataSet by its name, if it exists.  Defers refreshing the data set list
        /// until a user requests a list, to prevent wasting time getting a list that will never be used in
        /// the loading of a project file, only to have the data set list regenerated anyway.
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        public virtual MIROLIX_DataSet getAvailableDataSetByName(String sName) {
            // The list is fetched at most once until the flag is reset. If refreshDataSetList
            // throws, the flag stays false and the next lookup retries; the base version always
            // throws.
            if (!m_bDataSetListRefreshed) {
                refreshDataSetList();
                m_bDataSetListRefreshed = true;
            } // if

            foreach (MIROLIX_DataSet pDataSet in AvailableDataSets) {
                // The match is ordinal and case-sensitive. The first data set with that name is
                // returned, or null if none matches.
                if (pDataSet.Name == sName) {
                    return pDataSet;
                } // if
            } // foreach

            return null;
        }

        public virtual void refreshDataSetList() {
            throw new Exception("This needs to be overridden");
        } // refreshDataSetList

        /**
         * Handler for another property changing.
         * */
        private void _handlePropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // If the licensee changed, update the licensees for the data sets...
            if (e.PropertyName.Equals("IAppLicenseMgr", StringComparison.InvariantCultureIgnoreCase)) {
                _updateLicenseMgrsForDataSets();
            } // if
        } // _handlePropertyChanged

        /// <summary>
        /// Only data sets already in the list are updated; ones added afterwards keep whatever
        /// manager they had.
        /// </summary>
        private void _updateLicenseMgrsForDataSets() {
            // Make sure our data sets all get the same license manager...
            foreach (MIROLIX_DataSet pDataSet in AvailableDataSets) {
                pDataSet.IAppLicenseMgr = IAppLicenseMgr;
            } // foreach
        } // _updateLicenseMgrsForDataSets

        /**
         * Used to cleanup any custom handlers
         * **/
        public virtual void cleanupHandlers() {
            // Removal works with a new delegate instance because delegates compare equal by target
            // and method.
            PropertyChanged -= new PropertyChangedEventHandler(_handlePropertyChanged);
        }

        public static String XML_ELE_DATASOURCE = "datasource";
        public static String XML_ELE_OPTIONS = "options";
        public static String XML_ATTRIB_DSNNAME = "name";
        public static String XML_ATTRIB_TYPE = "type";
        protected static String XML_ATTRIB_USER = "user";
        protected static String XML_ATTRIB_PASSWORD = "password";
        public static String XML_ATTRIB_DSNINDEX = "dsnindex";

        // The schema for a given dsn file if there's a schema file.
        public static String XML_ATTRIB_SCHEMA = "schema";

        /// <summary>
        /// Used to export the current settings to xml to be read in later.
        /// </summary>
        /// <param name="pXmlDest"></param>
        /// <param name="sXmlElement"></param>
        public virtual void toXml(XmlWriter pXmlDest, String sXmlElement) {
            // Name and DataSetFilter are not written. fromXml reads back only user, password and
            // dsnindex.
            pXmlDest.WriteStartElement(sXmlElement);

            // Write out username
            if (this.m_sUsername != null)
                pXmlDest.WriteAttributeString(XML_ATTRIB_USER, this.m_sUsername);

            // Write out encrypted password...
            if (this.Password_Encrypted != null)
                pXmlDest.WriteAttributeString(XML_ATTRIB_PASSWORD, this.Password_Encrypted);

            // Write out dsn index...
            pXmlDest.WriteAttributeString(XML_ATTRIB_DSNINDEX, this.DsnIndex.ToString());

            pXmlDest.WriteEndElement();
        } // toXml

        /// <summary>
        /// Used to read in MIROLIX_DataSet settings from a project (or any other) XML file.  
        /// </summary>
        /// <param name="xmlDataSourceNode"></param>
        public virtual void fromXml(XmlNode xmlDataSourceNode) {
            // Writes the field directly, so loading a username fires no PropertyChanged and does
            // not set m_bConnectionParamsChanged, unlike the password below.
            this.m_sUsername = MIROLIX_XmlHelper.AttributeAsString(xmlDataSourceNode, XML_ATTRIB_USER, "");
            // Goes through the Password setter, so a changed password fires PropertyChanged and
            // flags the connection parameters.
            this.Password_Encrypted = MIROLIX_XmlHelper.AttributeAsString(xmlDataSourceNode, XML_ATTRIB_PASSWORD, "");
            this.DsnIndex = MIROLIX_XmlHelper.AttributeAsInt(xmlDataSourceNode, XML_ATTRIB_DSNINDEX, 0);
        } // fromXml

        #endregion Methods
    }
}
