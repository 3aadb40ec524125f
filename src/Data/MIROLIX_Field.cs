/*
 * Holds one session field: its index, name, data and field types, value and export and update
 * flags. Each setter raises PropertyChanged only on a real change, and a field type change also
 * raises FieldTypeChanged. Any change raised to a listener sets a DataChanged flag that stays set.
 * toXml and readXML round-trip only the index, name and field type. readXML writes the backing
 * fields directly, so loading raises no events and does not set DataChanged.
 */
using System;
using System.Xml;
using System.ComponentModel;
using MIROLIX.Helpers;

namespace MIROLIX.Data
{
	public class MIROLIX_Field : System.ComponentModel.INotifyPropertyChanged
	{
		public static string XML_ELE_FIELD = "field";

		protected static string XML_ATTRIB_INDEX = "index";
		protected static string XML_ATTRIB_NAME = "name";
		protected static string XML_ATTRIB_FIELDTYPE = "type";

		#region Events
		public delegate void FieldTypeChangedEventHandler( object sender, MIROLIX_Field_TP_EventArgs e );
		public event FieldTypeChangedEventHandler FieldTypeChanged;

		/// <summary>
		/// The args wrap this field, and nothing happens when no handler is attached.
		/// </summary>
		public void FireFieldTypeChanged()
		{
			if (FieldTypeChanged != null)
			{
				MIROLIX_Field_TP_EventArgs	eventArgs =
					new MIROLIX_Field_TP_EventArgs(this);

				FieldTypeChanged(this, eventArgs);
			}
		}
		#endregion

		#region Property Changed Event Handling
		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the PropertyChangedEvent.
		/// </summary>
		/// <param name="sPropertyName">Name of property.</param>
		public void FirePropertyChanged(string sPropertyName)
		{
			// DataChanged is set only inside this check, so changes made while nothing listens to
			// PropertyChanged are not recorded.
			if (PropertyChanged != null)
			{
				// A handler exception is swallowed, so the flag is still set and the calling
				// setter finishes normally.
				try
				{
					PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
				}
				catch { }
				m_bDataChanged = true;
			}
		}
		#endregion

		// Property:	DataChanged
		public bool DataChanged
		{
			get
			{
				return m_bDataChanged;
			}
		}


		#region Class Members - php_data columns --------------------

		/// <summary>
		/// -1 marks an unassigned index, the same default readXML uses when the index attribute is
		/// missing.
		/// </summary>
		protected int m_nFieldIndex = -1;
		protected string m_sName = "(new)";

		/// <summary>
		/// Nothing in this class clears it, so once true it stays true.
		/// </summary>
		private bool m_bDataChanged;

		// Label:	Data Type
		protected eMIROLIX_DataType m_eDataType;

		// Label:	Field Type
		protected eMIROLIX_FieldType m_eFieldType;

		private bool m_bIncludeInDataExport = true;

		protected string m_sValue;

		protected bool m_bUpdateField;

		#endregion

		protected MIROLIX_Session m_pSourceSession;

		/*********************************************************/
		/******************    CONSTRUCTORS    *******************/
		/*********************************************************/
		public MIROLIX_Field()
		{
		}

		/*********************************************************/
		/*********************    PUBLIC    **********************/
		/*********************************************************/
		public MIROLIX_Field(int nFieldIndex)
		{
			// Goes through the property, so a non-negative index raises a FieldIndex change, while
			// -1 equals the default and raises nothing.
			FieldIndex = nFieldIndex;
		}

		/*********************************************************/
		/***************    PUBLIC - PROPERTIES    ***************/
		/*********************************************************/

		// Property:	FieldIndex
		public int FieldIndex
		{
			get
			{
				return m_nFieldIndex;
			}
			set
			{
				// Assigning the current value raises no event and leaves DataChanged untouched, as
				// in the other setters.
				if (value != m_nFieldIndex)
				{
					m_nFieldIndex = value;
					FirePropertyChanged("FieldIndex");
				}
			}
		}
		/// <summary>
		/// For example, index 0 shows as 1, and an unassigned -1 shows as 0.
		/// </summary>
		public int FieldIndex_Display
		{
			// The field number as it is displayed to the user (base 1, not zero).
			get { return FieldIndex + 1; }
		}


		// Property:	Session
		public MIROLIX_Session Session
		{
			get
			{
				return m_pSourceSession;
			}
			set
			{
				// Raises no change event and does not set DataChanged.
				m_pSourceSession = value;
			}
		}


		// Property:	Name
		//	Setup Name property member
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
					// A null name is stored as an empty string.
					if (value == null)
					{
						value = "";
					}
					m_sName = value;
					FirePropertyChanged("Name");
				}
			}
		}

		// Property:	DataType
		public eMIROLIX_DataType DataType
		{
			get
			{
				return m_eDataType;
			}
			set
			{
				if (value != m_eDataType)
				{
					m_eDataType = value;
					FirePropertyChanged("DataType");
					// IsDateTime is derived from the data type, so its bound listeners must be
					// told too.
					FirePropertyChanged("IsDateTime");
				}
			}
		}

		// Property:	FieldType
		public eMIROLIX_FieldType FieldType
		{
			get
			{
				return m_eFieldType;
			}
			set
			{
				if (value != m_eFieldType)
				{
					m_eFieldType = value;
					FirePropertyChanged("FieldType");
					// Property listeners run before FieldTypeChanged handlers.
					FireFieldTypeChanged();
				}
			}
		}

		// Property:	IncludeInDataExport
		public bool IncludeInDataExport
		{
			get
			{
				return m_bIncludeInDataExport;
			}
			set
			{
				if (value != m_bIncludeInDataExport)
				{
					m_bIncludeInDataExport = value;
					FirePropertyChanged("IncludeInDataExport");
				}
			}
		}

		// Property:	UpdateField
		public bool UpdateField
		{
			get
			{
				return m_bUpdateField;
			}
			set
			{
				if (value != m_bUpdateField)
				{
					m_bUpdateField = value;
					FirePropertyChanged("UpdateField");
				}
			}
		}

		// Property:	Value
		public string Value
		{
			get
			{
				return m_sValue;
			}
			set
			{
				if (value != m_sValue)
				{
					m_sValue = value;
					FirePropertyChanged("Value");
				}
			}
		}

		public bool IsDateTime
		{
			get
			{
				// True only for the DateTime data type, false for every other one.
				return (m_eDataType == eMIROLIX_DataType.DateTime);
			}
		}




		//========================================================//
		//==================    PUBLIC METHODS    ================//
		//========================================================//
		/// <summary>
		/// toString overridden method.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}


		/// <summary>
		/// Writes index, name and field type, the attributes that readXML reads.
		/// </summary>
		public void toXml(XmlWriter pXmlDest)
		{
			// Writes a single "field" element. The value, data type and flags are not written.
			pXmlDest.WriteStartElement(XML_ELE_FIELD);
			{
				pXmlDest.WriteAttributeString(XML_ATTRIB_INDEX, m_nFieldIndex.ToString());
				pXmlDest.WriteAttributeString(XML_ATTRIB_NAME, m_sName);
				// The enum's name is written, which readXML parses back into the same type.
				pXmlDest.WriteAttributeString(XML_ATTRIB_FIELDTYPE, m_eFieldType.ToString());
			}
			pXmlDest.WriteEndElement();
		}


		//Method: readXML()
		public virtual void readXML(XmlNode xmlNode)
		{
			// Missing attributes fall back to -1, "(new)" and Text.
			m_nFieldIndex 		= MIROLIX_XmlHelper.AttributeAsInt(xmlNode, XML_ATTRIB_INDEX, -1);
			m_sName				= MIROLIX_XmlHelper.AttributeAsString(xmlNode, XML_ATTRIB_NAME, "(new)");
			m_eFieldType		= (eMIROLIX_FieldType)MIROLIX_XmlHelper.AttributeAsEnum(xmlNode, XML_ATTRIB_FIELDTYPE,
				typeof(eMIROLIX_FieldType), eMIROLIX_FieldType.Text);
		}


	}


}
