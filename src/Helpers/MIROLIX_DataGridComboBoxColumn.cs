using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;

namespace MIROLIX.Helpers
{
    /// <summary>
    /// Combo box column whose cells hold whole list items as values and show each item's
    /// DisplayMember.
    /// </summary>
    public class MIROLIX_DataGridComboBoxColumn : DataGridViewComboBoxColumn
    {
        public MIROLIX_DataGridComboBoxColumn()
        {
            CellTemplate = new MIROLIX_DataGridComboBoxCell();

        }
    }

    /// <summary>
    /// Formats and parses through the DisplayMember property of the item itself, so the cell value
    /// is the list object rather than a ValueMember value.
    /// </summary>
    public class MIROLIX_DataGridComboBoxCell : DataGridViewComboBoxCell
    {

        private PropertyDescriptor displayProp;

        // Takes the owning column's value type where one is set. Mono's combo box cell reports
        // string as its own, and DisplayProp then finds no DisplayMember.
        public override Type ValueType
        {
            get
            {
                if ((OwningColumn != null) && (OwningColumn.ValueType != null))
                {
                    return OwningColumn.ValueType;
                }
                return base.ValueType;
            }
        }

        // Returns the combobox datasource manager.
        private CurrencyManager ListManager
        {
            // Taken from the grid's BindingContext by DataSource and the DisplayMember binding
            // path. This is null while the cell is not in a grid, when there is no DataSource, or
            // when the lookup throws.
            get
            {
                if (DataSource == null)
                    return null;

                CurrencyManager lm = null;
                try
                {
                    BindingMemberInfo bmi = new
                        BindingMemberInfo(base.DisplayMember);
                    if (this.DataGridView != null)
                    {
                        lm = (CurrencyManager)this.DataGridView.BindingContext
                         [DataSource, bmi.BindingPath];
                    }
                    return lm;
                }
                catch
                {
                    return null;
                }
            }
        }

        // Gets the value of DisplayMember property for the cell item.
        private PropertyDescriptor DisplayProp
        {
            get
            {
                // The descriptor is looked up once and cached in displayProp; later changes to
                // DisplayMember or ValueType are not picked up. Without a list manager it comes
                // from ValueType's properties, and with neither there is none.
                if (ListManager == null && ValueType != null)
                {
                    if (displayProp == null)
                        displayProp = TypeDescriptor.GetProperties
                                      (ValueType).Find(DisplayMember, true);
                }
                else if (ListManager != null)
                {
                    // Checks whether the object has been initialized already.
                    if (displayProp == null)
                        displayProp = ListManager.GetItemProperties().Find
                                   (DisplayMember, true);
                }
                return displayProp;
            }
        }


        // Selects the cell's item in the editing combo box. Mono's cell leaves it unselected when
        // a DataSource is set, and the blank text then fails to parse when the cell is left.
        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            ComboBox pComboBox = DataGridView.EditingControl as ComboBox;
            if ((pComboBox != null) && (initialFormattedValue is string))
            {
                pComboBox.SelectedIndex = pComboBox.FindStringExact((string)initialFormattedValue);
            }
        }

        // Converts the provided value into a string representation.
        protected override object GetFormattedValue(object value,
            int rowIndex, ref DataGridViewCellStyle cellStyle,
            TypeConverter valueTypeConverter,
            TypeConverter formattedValueTypeConverter,
            DataGridViewDataErrorContexts context)
        {

            // Return the appropriate EmptyText or value.

            if (value == null || value == cellStyle.DataSourceNullValue)
                return "";
            // Null, the style's DataSourceNullValue (compared by reference) and a missing display
            // property all show as an empty string. A display value of another type, such as a
            // number, shows as its text.
            if (DisplayProp == null)
                return "";
            
            return Convert.ToString(DisplayProp.GetValue(value));
        }

        // Converts the string representation into the actual item in the list.

        public override object ParseFormattedValue(object formattedValue,
          DataGridViewCellStyle cellStyle,
          TypeConverter formattedValueTypeConverter,
          TypeConverter valueTypeConverter)
        {
 
            // Go through each item in the combobox and match with the
            // formattedvalue text and  select item.
            if (DisplayProp == null)
            {
                // formattedValue must be a string, or the casts throw. Without a display property
                // items are matched by ToString, and no match returns null without trying the base
                // parser.
                foreach (object item in Items)
                {
                    if (item.ToString() == (string)formattedValue)
                    {
                        return item;
                    }
                }
                return null;
            }
            else if (ListManager == null)
            {
                // Exact, case-sensitive match on the display property; the first matching item
                // becomes the cell value. With no match, the base parser is used.
                foreach (object item in Items)
                {
                    if (Convert.ToString(DisplayProp.GetValue(item)) == (string)formattedValue)
                    {
                        return item;
                    }
                }
            }
            else
            {
                foreach (object item in ListManager.List)
                {
                    if (Convert.ToString(DisplayProp.GetValue(item)) == (string)formattedValue)
                    {
                        return item;
                    }
                }
            }
            return base.ParseFormattedValue(formattedValue, cellStyle,
                formattedValueTypeConverter, valueTypeConverter);
        }
    }
}
