using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.ComponentModel;
using System.IO;
using MIROLIX.Helpers;
using MIROLIX.TracerPlus;

namespace MIROLIX.Data
{
	public class MIROLIX_Session_Consts
	{
		public const string XML_ELE_SESSION = "session";
		public const string XML_ATTRIB_SESSIONNAME = "name";
		public const string XML_ATTRIB_SESSIONFILENAME = "filename";
		public const string XML_ELE_GENERAL = "general";
		public const string XML_ATTRIB_INDEX = "index";
		public const string XML_ATTRIB_ENABLED = "enabled";
		public const string XML_ATTRIB_READONLY = "readonly";

		// HTML 5
		// =====================
		public const string HTML_ATTRIB_INDEX = "data-sessionindex";
		public const string HTML_ATTRIB_ENABLED = "data-sessionenabled";
		public const string HTML_ATTRIB_TPCLIVEENABLED = "data-tpcliveenabled";
		public const string HTML_ATTRIB_TPCLIVEHOSTID = "data-tpclivehostid";
		public const string HTML_ATTRIB_TPCLIVEPROFILEID = "data-tpcliveprofileid";

		public const string XML_ELE_FIELDS = "fields";

		public const string STR_FORMATTER_SESSIONNAME = "Session {0:00}";
		public const string STR_FORMATTER_FIELDNAME = "Field{0}";
		/// <summary>
		/// Index is zero-based but the file name is one-based: session 0 gives "S01_config.tsc".
		/// </summary>
		public const string STR_FORMATTER_XMLFILENAME = "S{0:00}_config.tsc";			// use string.Format(STR_FORMATTER_XMLFILENAME, nIndex+1);


		public const int INT_ABS_MIN_FIELDS = 0;
		/// <summary>
		/// Bounds on the number of fields per session.
		/// </summary>
		public const int INT_ABS_MAX_FIELDS = 999;
	}


	/// <summary>
	/// A session: general settings plus an ordered list of fields that is kept sorted and
	/// renumbered by FieldIndex.
	/// </summary>
	public class MIROLIX_Session : System.ComponentModel.INotifyPropertyChanged
	{
		#region Events
		#region Property Changed Event Handling
		//Event: PropertyChanged
		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the PropertyChangedEvent.
		/// </summary>
		/// <param name="sPropertyName">Name of property.</param>
		public void FirePropertyChanged(string sPropertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
			}
		}
		#endregion


		#region Collection Changed Event Handling
		/// <summary>
		/// Occurs when the collection in the session changes.
		/// </summary>
		public event CollectionChangeEventHandler CollectionChanged;
		/// <summary>
		/// Raises the CollectionChanged event.
		/// </summary>
		/// <param name="ccevent">A CollectionChangeEventArgs that contains the event data.</param>
		protected void FireCollectionChanged(CollectionChangeEventArgs ccevent)
		{
			if (CollectionChanged != null)
			{
				// Fires a new args object carrying the same action and element.
				CollectionChanged(this, new CollectionChangeEventArgs(ccevent.Action, ccevent.Element));
			}
		}
		#endregion
		#endregion


		/*********************************************************/
		/******************    CONSTRUCTORS    *******************/
		/*********************************************************/
		public MIROLIX_Session()
		{

		}



		/*********************************************************/
		/*************    PROPERTIES - PUBLIC    *****************/
		/*********************************************************/
		// ***** Property: Self *****
		public MIROLIX_Session Self
		{
			get { return this; }
		}

		// ***** Property: Index *****
		public int SessionIndex
		{
			get
			{
				return m_nIndex;
			}
			set
			{
				m_nIndex = value;
			}
		}


		// ***** Property: Enabled *****
		/// <summary>
		/// Setup Enabled property.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return m_bEnabled;
			}
			set
			{
				if (value != m_bEnabled)
				{
					m_bEnabled = value;
					FirePropertyChanged("Enabled");
				}
			}
		}


		// ***** Property: Name *****
		/// <summary>
		/// Setup Name property.
		/// </summary>
		private string m_sName = "(new session)";	// this value is set when the session is loaded from the Session document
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

		// ***** Property: WorkingDirectory *****
		/// <summary>
		/// Setup WorkingDirectory property.
		/// </summary>
		public string WorkingDirectory
		{
			get
			{
				// An unset or empty directory is filled in with the process's current directory on
				// first read, so the value can change with the current directory until it is first
				// read.
				if (m_sWorkingDirectory == null || m_sWorkingDirectory.Length <= 0)
				{
					WorkingDirectory = MIROLIX_GenHelper.MakeDirEndInSlash(Directory.GetCurrentDirectory());
				}
				return m_sWorkingDirectory;
			}
			set
			{
				if (value != m_sWorkingDirectory)
				{
					m_sWorkingDirectory = value;
				}
			}
		}


		// ***** Property: XMLFilename *****
		// Read only property to retrieve the path to the XML file that filled this session.
		public string XMLFilename
		{
			get
			{
				// Derived from SessionIndex, not from the file actually loaded.
				string sOut = string.Format(MIROLIX_Session_Consts.STR_FORMATTER_XMLFILENAME, SessionIndex + 1);
				return sOut;
			}
		}

		// ***** Property: Fields *****
		public BindingList<MIROLIX_Field> Fields
		{
			get
			{
				// The list is created on first use, so Fields is never null.
				if (m_aFieldList == null)
				{
					m_aFieldList = new BindingList<MIROLIX_Field>();
				}
				return m_aFieldList;
			}
		}


		// ***** Property: ReadOnly *****
		public bool ReadOnly
		{
			get
			{
				return m_bReadOnly;
			}
			set
			{
				if (value != m_bReadOnly)
				{
					m_bReadOnly = value;
					FirePropertyChanged("ReadOnly");
				}
			}
		}



		// ***** Property: Project *****
		public MIROLIX_Project Project
		{
			get
			{
				return m_pParentProject;
			}
			set
			{
				if (value != m_pParentProject)
				{
					m_pParentProject = value;
					FirePropertyChanged("Project");
				}
			}
		}



		/*********************************************************/
		/**************    METHODS - PUBLIC    *******************/
		/*********************************************************/
		public virtual MIROLIX_Field addField(int nFieldIndex)
		{
			// 		if an index is not specified, automatically calculate one by looking at the existing fields.
			if(nFieldIndex < 0)
			{
				// An index of Fields.Count places the new field after the others when indexes are
				// contiguous.
				nFieldIndex = Fields.Count;
			}
			MIROLIX_Field pNewField = new MIROLIX_Field(nFieldIndex);
			return addField(pNewField);
		}

		/// <summary>
		/// Returns the field that ends up in the list, which may be an existing one, so callers
		/// should use the return value rather than their argument.
		/// </summary>
		public MIROLIX_Field addField(MIROLIX_Field pFieldToAdd)
		{
			// Make sure field doesn't exist yet.
			foreach (MIROLIX_Field pField in Fields)
			{
				// Duplicate indexes are rejected: the existing field is returned and no event is
				// raised.
				if (pFieldToAdd.FieldIndex == pField.FieldIndex)
				{
					// if new field found existing one, just send back existing field.
					return pField;
				}
			}
			// Insert in order of index
			bool bInserted = false;
			for (int a = 0; a < Fields.Count; a++)
			{
				// Inserts before the first field with a larger index, keeping the list sorted by
				// FieldIndex; indexes are not renumbered here, so gaps stay.
				if(pFieldToAdd.FieldIndex < Fields[a].FieldIndex)
				{
					Fields.Insert(a, pFieldToAdd);
					bInserted = true;
					break;
				}
			}
			if(!bInserted)
			{
				Fields.Add(pFieldToAdd);
			}
			FireCollectionChanged(new CollectionChangeEventArgs(CollectionChangeAction.Add, pFieldToAdd));
			return pFieldToAdd;
		}

		public void removeField(int nFieldIndex)
		{
			// Takes a list position, not a FieldIndex; an out-of-range position throws.
			MIROLIX_Field pRemovingField = Fields[nFieldIndex];
			removeField(pRemovingField);
		}

		public void removeField(MIROLIX_Field pFieldToRemove)
		{
			if (pFieldToRemove == null)
			{
				return;
			}

			Fields.Remove(pFieldToRemove);
			FireCollectionChanged(new CollectionChangeEventArgs(CollectionChangeAction.Remove, pFieldToRemove));
			// Renumbers after the event, so listeners of the Remove event still see the old
			// indexes on the remaining fields.
			_refreshFieldIndexes();
		}


		public void moveFieldUp(MIROLIX_Field pFieldToMove)
		{
			// Find index of pFieldToMove and then send it down below the field at the top above it.
			int nIndex = Fields.IndexOf(pFieldToMove) - 1;

			// Also returns when the field is not in the list, because IndexOf gives -1.
			if (nIndex < 0)
			{
				return;
			}

			MIROLIX_Field pFieldAbove = Fields[nIndex];
			if (pFieldAbove != null)
			{
				// Moving a field up is done by moving the field above it down by one.
				moveFieldDown(pFieldAbove);
			}
		}

		public void moveFieldDown(MIROLIX_Field pFieldToMove)
		{
			// Find index of pFieldToMove and place it after the field at its index plus 1.
			// Easiest way to do this is to add 2 to the index and insert it at that next index
			// and then remove the one at the original index.
			int nIndex = Fields.IndexOf(pFieldToMove);

			// The last field cannot move down. A field not in the list gives -1 and would pass
			// this check.
			if (nIndex >= Fields.Count - 1)
			{
				return;
			}

			// Inserting first at nIndex + 2 puts the field after its lower neighbour; the original
			// copy stays at nIndex and is then removed. Example with A,B,C moving A: A,B,A,C then
			// B,A,C.
			Fields.Insert(nIndex + 2, pFieldToMove);
			Fields.RemoveAt(nIndex);
			_refreshFieldIndexes();
			FireCollectionChanged(new CollectionChangeEventArgs(CollectionChangeAction.Refresh, Fields));
		}


		/// <summary>
		/// nIndex is a list position; negative values are clamped to 0, larger values than Count
		/// throw.
		/// </summary>
		public void insertField(MIROLIX_Field pFieldToInsert, int nIndex)
		{
			int nInsertAboveListIndex = nIndex;

			if (nInsertAboveListIndex < 0) { nInsertAboveListIndex = 0; }

			Fields.Insert(nInsertAboveListIndex, pFieldToInsert);
			_refreshFieldIndexes();
			FireCollectionChanged(new CollectionChangeEventArgs(CollectionChangeAction.Add, pFieldToInsert));
		}

		public virtual void insertField(MIROLIX_Field pInsertAbove)
		{
			MIROLIX_Field pNewField = new MIROLIX_Field();
			insertField(pInsertAbove, pNewField);
		}
		public void insertField(MIROLIX_Field pInsertAbove, MIROLIX_Field pNewField)
		{
			// The new field takes the FieldIndex of the field it goes above, which is then
			// corrected by the renumbering below.
			int nInsertAboveIndex = pInsertAbove.FieldIndex;
			int nInsertAboveListIndex = Fields.IndexOf(pInsertAbove);
			int nAssignedFieldIndex = nInsertAboveIndex;	// initial value

			if (nAssignedFieldIndex < 0) { nAssignedFieldIndex = 0; }
			pNewField.FieldIndex = nAssignedFieldIndex;
			// If pInsertAbove is not in the list, the new field goes to the top.
			if (nInsertAboveListIndex < 0) { nInsertAboveListIndex = 0; }

			Fields.Insert(nInsertAboveListIndex, pNewField);
			_refreshFieldIndexes();
			FireCollectionChanged(new CollectionChangeEventArgs(CollectionChangeAction.Add, pNewField));
		}







		public bool doesFieldExistInSession(MIROLIX_Field pFieldToCheck)
		{
			bool bExists = false;

			if (pFieldToCheck == null) { return bExists; }

			return Fields.Contains(pFieldToCheck);
		}

		public MIROLIX_Field getFieldByName(string sFieldName)
		{
			MIROLIX_Field pFoundField = null;
			int nFieldCount = Fields.Count;

			// look by exact name first
			for (int a = 0; a < nFieldCount; a++)
			{
				if (sFieldName == Fields[a].Name)
				{
					pFoundField = Fields[a];
					break;
				}
			}

			return pFoundField;
		}

		public MIROLIX_Field getFieldByFieldIndex(int nFieldIndex)
		{
			MIROLIX_Field pFoundField = null;
			int nFieldCount = Fields.Count;

			// look by index first
			if (nFieldIndex >= 0 && nFieldIndex < nFieldCount && Fields[nFieldIndex].FieldIndex == nFieldIndex)
			{
				pFoundField = Fields[nFieldIndex];
			}

			// then look by exact field index
			if (pFoundField == null)
			{
				for (int a = 0; a < nFieldCount; a++)
				{
					if (nFieldIndex == Fields[a].FieldIndex)
					{
						pFoundField = Fields[a];
						break;
					}
				}
			}

			return pFoundField;
		}



		/// <summary>
		/// Names are one-based: field 0 is named "Field1". Existing fields with the same index are
		/// kept and their new counterparts discarded.
		/// </summary>
		public void createDefaultFieldList(int nFieldCount)
		{
			for (int a = 0; a < nFieldCount; a++)
			{
				MIROLIX_Field pNewField = new MIROLIX_Field(a);
				pNewField.Name = string.Format(MIROLIX_Session_Consts.STR_FORMATTER_FIELDNAME, a + 1);
				addField(pNewField);
			}
		}







		/*********************************************************/
		/**************    METHODS - PRIVATE    ******************/
		/*********************************************************/
		// Update field indexes.
		private void _refreshFieldIndexes()
		{
			// Afterwards FieldIndex equals list position for every field, with no gaps.
			int nFieldCount = Fields.Count;

			// first update all field indexes.
			for (int a = 0; a < nFieldCount; a++)
			{
				MIROLIX_Field pField = Fields[a];
				if (pField != null)
				{
					pField.FieldIndex = a;
				}
			}
		}







		/*********************************************************/
		/****************    METHODS - XML    ********************/
		/*********************************************************/
		// Section: XML - Methods - Reading

		// Method: loadSessionFromFile()
		public void loadSessionFromFile()
		{
			loadSessionFromFile(XMLFilename);
		}

		// Method: loadSessionFromFile()
		public void loadSessionFromFile(string sFromFile)
		{
			XmlDocument xmlSource = new XmlDocument();
			xmlSource.Load(sFromFile);

			_loadXMLDocument(xmlSource);
			// "Session_Loaded" is not a property; listeners use it as a signal that loading
			// finished.
			FirePropertyChanged("Session_Loaded");
		}


		// Method: _loadXMLDocument()
		private void _loadXMLDocument(System.Xml.XmlDocument xmlSource)
		{
			System.Xml.XmlElement xmlRoot = xmlSource.DocumentElement;

			_readXML(xmlRoot);
		}



		// Method: _readXML()		(protected virtual)
		protected virtual void _readXML(XmlNode xmlSource)
		{
			// The root may itself be the session element; general settings are read after fields,
			// and only from direct children.
			if (xmlSource.Name.Equals(MIROLIX_Session_Consts.XML_ELE_SESSION))
			{
				_readElement_Session(xmlSource);
			}

			foreach (XmlNode xmlNode in xmlSource.ChildNodes)
			{
				// fields
				if (xmlNode.Name.Equals(MIROLIX_Session_Consts.XML_ELE_FIELDS))
				{
					_readElement_Fields(xmlNode);
				}
			}

			foreach (XmlNode xmlNode in xmlSource.ChildNodes)
			{
				if (xmlNode.Name.Equals(MIROLIX_Session_Consts.XML_ELE_SESSION))
				{
					_readElement_Session(xmlNode);
				}
				else if (xmlNode.Name.Equals(MIROLIX_Session_Consts.XML_ELE_GENERAL))
				{
					_readElement_General(xmlNode);
				}
			}
		}



		// Method: _readElement_Fields()		(protected virtual)
		protected virtual void _readElement_Fields(XmlNode xmlSource)
		{
			foreach (XmlNode xmlNode in xmlSource.ChildNodes)
			{
				// A field without an index is appended after the last one, with the next index.
				int nIndex = MIROLIX_XmlHelper.AttributeAsInt(xmlNode, MIROLIX_Session_Consts.XML_ATTRIB_INDEX, -1);
				if (nIndex < 0)
				{
					nIndex = (Fields.Count > 0) ? Fields[Fields.Count - 1].FieldIndex + 1 : 0;
				}
				MIROLIX_Field pDataField = getFieldByFieldIndex(nIndex);

				if (pDataField == null)
				{
					pDataField = new MIROLIX_Field(nIndex);
					addField(pDataField);
				}

				// readXML reads the index attribute again, -1 when missing, so the index worked out
				// above is set back.
				pDataField.readXML(xmlNode);
				pDataField.FieldIndex = nIndex;
			}
		}



		// Method: _readElement_Session()		(protected virtual)
		protected virtual void _readElement_Session(XmlNode xmlSource)
		{
			// This ends up being kind of useless.  By the time we read a session nodes, its index has already
			//		been used to assign it to a slot and load from its file.  This is better done actually while the session files
			//		are being enumerated at the source.
			// Read through and initialize sessions to their proper index.
			SessionIndex = MIROLIX_XmlHelper.AttributeAsInt(xmlSource, MIROLIX_Session_Consts.XML_ATTRIB_INDEX, 0);
		}



		// Method: _readElement_General()		(protected virtual)
		protected virtual void _readElement_General(XmlNode xmlSource)
		{
			// A missing name sets Name to null, not to the default.
			Name = MIROLIX_XmlHelper.AttributeAsString(xmlSource, MIROLIX_Session_Consts.XML_ATTRIB_SESSIONNAME, null);
			Enabled = MIROLIX_XmlHelper.AttributeAsBool(xmlSource, MIROLIX_Session_Consts.XML_ATTRIB_ENABLED, false);
			ReadOnly = MIROLIX_XmlHelper.AttributeAsBool(xmlSource, MIROLIX_Session_Consts.XML_ATTRIB_READONLY, false);
		}

		// Section: XML - Methods - Writing
		protected virtual void _writeToXML(XmlWriter pXMLDest, bool bAsExport)
		{

		}


		protected virtual void _xmlWriteGeneralInfo(System.Xml.XmlWriter xmlDest)
		{
		}


		/*********************************************************/
		/**********    PROTECTED MEMBER FIELDS    ****************/
		/*********************************************************/

		private int m_nIndex;
		bool m_bEnabled;

		private bool m_bReadOnly;
		protected string m_sWorkingDirectory;

		protected BindingList<MIROLIX_Field> m_aFieldList;

		private MIROLIX_Project m_pParentProject = null;

	}
}
