using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using System.Collections.Generic;


namespace MIROLIX.Helpers
{
    /// <summary>
    /// Static helpers that find controls by name and wire WinForms data bindings. Unless update
    /// modes are passed in, every binding made here uses OnPropertyChanged in both directions, so
    /// edits reach the source on each change instead of on validation.
    /// </summary>
    public class MIROLIX_FormHelper
    {
        /// <summary>
        /// Attempts to find the control on the Form or its child controls
        /// </summary>
        /// <remarks>Usefull when labels/textboxes/etc are place inside of GroupBoxes or Panels.</remarks>
        /// <param name="pParentControl">Form to look for the control on.  NULL if child controls of the form should not be searched</param>
        /// <param name="sControlName">Name of the control to look for</param>        
        /// <returns>The control if it was found, null otherwise</returns>
        public static Control getControlByName(Control pParentControl, string sControlName)
        {
            // A null parent returns null, so the name-based overloads report false instead of
            // throwing. The parent itself is tested before any child.
            if (pParentControl == null)
            {
                return null;
            }

            //first check the parent control.
            if (pParentControl.Name.Equals(sControlName))
            {
                return pParentControl;
            }

            // Depth-first search: each child is tested by name, then its own children, before the
            // next sibling. When names repeat, the first match in that order wins. String.Equals
            // is ordinal and case-sensitive here, and a null sControlName never matches.
            Control retControl = null;
            //now handle the child controls
            foreach (Control child in pParentControl.Controls)
            {
                if (child.Name.Equals(sControlName))
                {
                    retControl = child;
                    break;
                }
                if (child.HasChildren)
                {
                    retControl = getControlByName(child, sControlName);
                    if (retControl != null)
                        break;
                }

            }
            return retControl;
        }

        /// <summary>
        /// Binds a control on a Winform to an object property.  
        /// Makes use of data binding.
        /// </summary>
        /// <remarks>Looks for controls on the form, and their children.  GroupBoxes, Panels, etc are searched as well.</remarks>
        /// <param name="pParentControl">Parent Ctrl on which the control was placed on.  IE, the form that the control should be found on</param>
        /// <param name="sControlName">Unique name of the control... doesn't include the form name.  case insensitive.</param>
        /// <param name="sControlProperty">Property of the control to bind... String or Text typically.</param>
        /// <param name="pDataSource">Data Source of the object type that binds</param>
        /// <param name="sDataSourceProperty">Property of the data source which has the needed or wanted value.</param>
        /// <param name="ContextToBind">Context associating the Data source to the control</param>
        /// <returns>True if the control was found on the form, False otherwise.</returns>
        public static bool bindControlToSimpleObject(Control pParentControl, string sControlName, string sControlProperty, Object pDataSource, string sDataSourceProperty, BindingContext ContextToBind, bool bClearOriginalBinding)
        {
            // Returns false both when no control has the name and when pDataSource is null, since
            // neither case creates a binding.
            Binding pBind = null;            
            Control pTargetControl = null;

            pTargetControl = getControlByName(pParentControl, sControlName);
            pBind = bindControlToSimpleObject(pTargetControl, sControlProperty, pDataSource, sDataSourceProperty, ContextToBind, bClearOriginalBinding);
            return (pBind != null);
        }

        /// <summary>
        /// Binds a control on a Winform to an object property.  
        /// Makes use of data binding.
        /// </summary>
        /// <remarks>Looks for controls on the form, and their children.  GroupBoxes, Panels, etc are searched as well.</remarks>
        /// <param name="pControl">Control that should be bound.</param>
        /// <param name="sControlProperty">Property of the control to bind... String or Text typically.</param>
        /// <param name="pDataSource">Data Source of the object type that binds</param>
        /// <param name="sDataSourceProperty">Property of the data source which has the needed or wanted value.</param>
        /// <param name="ContextToBind">Context associating the Data source to the control</param>
        /// <returns>The binding (if bound)</returns>
        public static Binding bindControlToSimpleObject(Control pControl, string sControlProperty, Object pDataSource, string sDataSourceProperty, BindingContext ContextToBind, bool bClearOriginalBinding)
        {
            // A null control or null pDataSource yields no binding, and null is returned. Existing
            // bindings are cleared whenever the control exists, so with a null pDataSource and
            // bClearOriginalBinding set the control is left unbound.
            Binding pBind = null;

            if (pControl != null)
            {
                if (bClearOriginalBinding)
                {
                    pControl.DataBindings.Clear();
                }
                if (pDataSource != null)
                {
                    pBind = pControl.DataBindings.Add(sControlProperty, pDataSource, sDataSourceProperty);
                }
            }
            // OnPropertyChanged both ways: the source is written on every change to the control
            // property, and the control refreshes whenever the source raises a change.
            if (pBind != null)
            {
                // this makes it so that when a change to the property takes place, that is fires a backward change to the db.
                pBind.DataSourceUpdateMode = DataSourceUpdateMode.OnPropertyChanged;
                pBind.ControlUpdateMode = ControlUpdateMode.OnPropertyChanged;
            }
            return pBind;
        }

        /// <summary>
        /// Binds a control on a Winform to an object property.  
        /// Makes use of data binding.
        /// </summary>
        /// <param name="pControl">Control that should be bound.</param>
        /// <param name="sControlProperty">Property of the control to bind... String or Text typically.</param>
        /// <param name="pDataSource">Data Source of the object type that binds</param>
        /// <param name="sDataSourceProperty">Property of the data source which has the needed or wanted value.</param>
        /// <param name="ContextToBind">Context associating the Data source to the control</param>
        /// <param name="bClearOriginalBinding">True if the original binding should be cleared, false otherwise</param>
        /// <param name="pDataSourceUpdateMode">Behavior pattern setting, Update when data source changes, etc.</param>
        /// <param name="pCtrlUpdateMode">Behavior pattern setting, etc.</param>
        /// <returns>The binding (if bound)</returns>
        public static Binding bindControlToSimpleObject(Control pControl, string sControlProperty, Object pDataSource, string sDataSourceProperty, BindingContext ContextToBind, bool bClearOriginalBinding, DataSourceUpdateMode pDataSourceUpdateMode, ControlUpdateMode pCtrlUpdateMode)
        {
            // Same as the overload above, but with caller-chosen update modes.
            Binding pBind = null;
            if (pControl != null)
            {
                if (bClearOriginalBinding)
                {
                    pControl.DataBindings.Clear();
                }
                if (pDataSource != null)
                {
                    pBind = pControl.DataBindings.Add(sControlProperty, pDataSource, sDataSourceProperty);
                }
            }
            if (pBind != null)
            {
                pBind.DataSourceUpdateMode = pDataSourceUpdateMode;
                pBind.ControlUpdateMode = pCtrlUpdateMode;
            }
            return pBind;
        }

        /// <summary>
        /// Binds a control on a Winform to an object property.  
        /// Makes use of data binding.
        /// </summary>
        /// <remarks>Looks for controls on the form, and their children.  GroupBoxes, Panels, etc are searched as well.</remarks>
        /// <param name="pParentControl">Parent Ctrl on which the control was placed on.  IE, the form that the control should be found on</param>
        /// <param name="sControlName">Unique name of the control... doesn't include the form name.  case insensitive.</param>
        /// <param name="sControlProperty">Property of the control to bind... String or Text typically.</param>        
        /// <param name="sDataSourceProperty">Property of the data source which has the needed or wanted value.</param>
        /// <param name="pDataSource">Data that the binding uses for forms.</param>
        /// <param name="ContextToBind">Context associating the Data source to the control</param>
        /// <param name="bClearOriginalBinding">True if the original binding should be cleared, false otherwise</param>
        /// <param name="pDataSourceUpdateMode">Behavior pattern setting, Update when data source changes, etc.</param>
        /// <param name="pCtrlUpdateMode">Behavior pattern setting, etc.</param>
        /// <returns>True if the control was found on the form, False otherwise.</returns>
        public static bool bindControlToSimpleObject(Control pParentControl, string sControlName, string sControlProperty, Object pDataSource, string sDataSourceProperty, BindingContext ContextToBind, bool bClearOriginalBinding, DataSourceUpdateMode pDataSourceUpdateMode, ControlUpdateMode pCtrlUpdateMode)
        {
            Binding pBind = null;            
            Control pTargetControl = null;

            pTargetControl = getControlByName(pParentControl, sControlName);
            pBind = bindControlToSimpleObject(pTargetControl, sControlProperty, pDataSource, sDataSourceProperty, ContextToBind, bClearOriginalBinding, pDataSourceUpdateMode, pCtrlUpdateMode);
            return (pBind != null);
        }

        /// <summary>
        /// Displays an enum to a control.  This is typically used for comboboxes
        /// and listboxes.
        /// </summary>
        /// <remarks>Looks for controls on the form, and their children.  GroupBoxes, Panels, etc are searched as well.</remarks>
        /// <param name="pParentControl">Parent Ctrl on which the control was placed on.  IE, the form that the control should be found on</param>
        /// <param name="sControlName">Unique name of the control... doesn't include the form name.  case insensitive.</param>
        /// <param name="sControlProperty">Property of the control to bind... String or Text typically.</param>
        /// <param name="sDataSourceProperty">Property of the data source which has the needed or wanted value.</param>
        /// <param name="pEnumSource">Type of the enum source.  ie, type(eEnumType)</param>
        /// <param name="pDestDataSource">Data Source of the object type that binds</param>
        /// <param name="ContextToBind">Context associating the Data source to the control</param>
        /// <returns>True if the control was found on the form, False otherwise.</returns>
        public static bool bindControlToListObjectFromEnums(Control pParentControl, string sControlName, string sControlProperty, object pDestDataSource, string sDataSourceProperty, Type pEnumSource, BindingContext ContextToBind, bool bClearOriginalBinding)
        {
            // Only ListControl targets such as ComboBox and ListBox qualify, because the enum
            // values are assigned to ListControl.DataSource.
            bool bRetValue = false;
            Control pTargetControl = null;

            pTargetControl = getControlByName(pParentControl, sControlName);
            if ((pTargetControl == null) || (!(pTargetControl is ListControl)))
            {
                return bRetValue;
            }
            bRetValue = bindControlToListObjectFromEnums(pTargetControl, sControlProperty, pDestDataSource, sDataSourceProperty, pEnumSource, ContextToBind, bClearOriginalBinding);
            return bRetValue;
        }

        /// <summary>
        /// Displays an enum to a control.  This is typically used for comboboxes
        /// and listboxes.
        /// </summary>
        /// <param name="pControl">Control to bind to</param>
        /// <param name="sControlProperty">Property of the control to bind... String or Text typically.</param>
        /// <param name="sDataSourceProperty">Property of the data source which has the needed or wanted value.</param>
        /// <param name="pEnumSource">Type of the enum source.  ie, type(eEnumType)</param>
        /// <param name="pDestDataSource">Data Source of the object type that binds</param>
        /// <param name="ContextToBind">Context associating the Data source to the control</param>
        /// <returns>True if the control was found on the form, False otherwise.</returns>
        public static bool bindControlToListObjectFromEnums(Control pControl, string sControlProperty, object pDestDataSource, string sDataSourceProperty, Type pEnumSource, BindingContext ContextToBind, bool bClearOriginalBinding)
        {
            // pControl must be a non-null ListControl; this overload does not check, and the cast
            // result is dereferenced. The name-based overload performs that check.
            Binding pBind = null;
            if (bClearOriginalBinding)
            {
                pControl.DataBindings.Clear();
            }
            (pControl as ListControl).DataSource = Enum.GetValues(pEnumSource);
            // The list is filled from Enum.GetValues even when pDestDataSource is null; the return
            // value only reports whether the destination binding was added. Items are the enum
            // values themselves, so the bound property should hold that enum type.
            if (pDestDataSource != null)
            {
                pBind = pControl.DataBindings.Add(sControlProperty, pDestDataSource, sDataSourceProperty);
            }
            if (pBind != null)
            {
                pBind.DataSourceUpdateMode = DataSourceUpdateMode.OnPropertyChanged;
                pBind.ControlUpdateMode = ControlUpdateMode.OnPropertyChanged;
            }
            return (pBind != null);
        }

         /// <summary>
        /// Displays an enum to a control.  This is typically used for comboboxes
        /// and listboxes.
        /// </summary>
        /// <param name="pControl">Control to bind to</param>
        /// <param name="sControlProperty">Property of the control to bind... String or Text typically.</param>
        /// <param name="sDataSourceProperty">Property of the data source which has the needed or wanted value.</param>
        /// <param name="pEnumSource">Type of the enum source.  ie, type(eEnumType)</param>
        /// <param name="pDestDataSource">Data Source of the object type that binds</param>
        /// <param name="ContextToBind">Context associating the Data source to the control</param>
        /// <param name="pDataSourceUpdateMode">Behavior pattern setting, Update when data source changes, etc.</param>
        /// <param name="pCtrlUpdateMode">Behavior pattern setting, etc.</param>
        /// <returns>True if the control was found on the form, False otherwise.</returns>
        public static bool bindControlToListObjectFromEnums(Control pControl, string sControlProperty, object pDestDataSource, string sDataSourceProperty, Type pEnumSource, BindingContext ContextToBind, bool bClearOriginalBinding, DataSourceUpdateMode pDataSourceUpdateMode, ControlUpdateMode pCtrlUpdateMode)
        {
            // Same as above with caller-chosen update modes; pControl must again be a non-null
            // ListControl.
            Binding pBind = null;
            if (bClearOriginalBinding)
            {
                pControl.DataBindings.Clear();
            }
            (pControl as ListControl).DataSource = Enum.GetValues(pEnumSource);
            if (pDestDataSource != null)
            {
                pBind = pControl.DataBindings.Add(sControlProperty, pDestDataSource, sDataSourceProperty);
            }
            if (pBind != null)
            {
                pBind.DataSourceUpdateMode = pDataSourceUpdateMode;
                pBind.ControlUpdateMode = pCtrlUpdateMode;
            }
            return (pBind != null);
        }

        /// <summary>
        /// Displays a Key-Value pair binding source to a listbox or combobox.  
        /// </summary>
        /// <remarks>Looks for controls on the form, and their children.  GroupBoxes, Panels, etc are searched as well.</remarks>
        /// <param name="pParentControl">Parent Ctrl on which the control was placed on.  IE, the form that the control should be found on</param>
        /// <param name="sControlName">Unique name of the control... doesn't include the form name.  case insensitive.</param>
        /// <param name="sControlProperty">Property of the control to bind... String or Text typically.</param>
        /// <param name="pDestDataSource">Data Source of the object type that binds</param>
        /// <param name="sDataSourceProperty">Property of the data source which has the needed or wanted value.</param>
        /// <param name="bsDataSource">Data source to use for the source of the conbobox or listbox</param>
        /// <param name="ContextToBind">Context associating the Data source to the control</param>
        /// <returns>True if the control was found on the form, False otherwise.</returns>
        public static bool bindListControlToKeyValueBindingSource(Control pParentControl, string sControlName, string sControlProperty, Object pDestDataSource, string sDataSourceProperty, BindingSource bsDataSource, BindingContext ContextToBind, bool bClearOriginalBinding)
        {
            bool bRetValue = false;
            Control pTargetControl = null;

            pTargetControl = getControlByName(pParentControl, sControlName);
            // Only ListControl targets are accepted, since the source is assigned to
            // ListControl.DataSource.
            if ((pTargetControl == null) || (!(pTargetControl is ListControl)))
            {
                return bRetValue;
            }
            bRetValue = bindListControlToKeyValueBindingSource(pTargetControl, sControlProperty, pDestDataSource, sDataSourceProperty, bsDataSource, ContextToBind, bClearOriginalBinding);
            return bRetValue;
        }

        /// <summary>
        /// Displays a Key-Value pair binding source to a listbox or combobox.  
        /// </summary>
        /// <param name="pControl">Control to bind to</param>
        /// <param name="sControlProperty">Property of the control to bind... String or Text typically.</param>        
        /// <param name="pDestDataSource">Data Source of the object type that binds</param>
        /// <param name="sDataSourceProperty">Property of the data source which has the needed or wanted value.</param>
        /// <param name="bsDataSource">Data source to use for the source of the conbobox or listbox</param>
        /// <param name="ContextToBind">Context associating the Data source to the control</param>
        /// <returns>True if the control was bound, False otherwise.</returns>
        public static bool bindListControlToKeyValueBindingSource(Control pControl, string sControlProperty, Object pDestDataSource, string sDataSourceProperty, BindingSource bsDataSource, BindingContext ContextToBind, bool bClearOriginalBinding)
        {
            // pControl must be a non-null ListControl. Items of bsDataSource must expose Key and
            // Value properties, as KeyValuePair entries of a dictionary do: Key is shown, and
            // Value is what SelectedValue returns. getDictionaryForEnum builds such a dictionary
            // with descriptions as keys.
            Binding pBind = null;            

            if (bClearOriginalBinding)
            {
                pControl.DataBindings.Clear();
            }

            (pControl as ListControl).DataSource = bsDataSource;
            (pControl as ListControl).DisplayMember = "Key";
            (pControl as ListControl).ValueMember = "Value";

            // Returns true only when the destination binding was added; the list is populated
            // regardless.
            if (pDestDataSource != null)
            {
                pBind = pControl.DataBindings.Add(sControlProperty, pDestDataSource, sDataSourceProperty);                
            }
            if (pBind != null)
            {
                pBind.DataSourceUpdateMode = DataSourceUpdateMode.OnPropertyChanged;
                pBind.ControlUpdateMode = ControlUpdateMode.OnPropertyChanged;
            }
            return (pBind != null);
        }

        /// <summary>
        /// Displays a simple control to a listbox or combobox.   Display member and Value
        /// member are both from the same list.
        /// </summary>
        /// <remarks>Looks for controls on the form, and their children.  GroupBoxes, Panels, etc are searched as well.</remarks>
        /// <param name="pParentControl">Parent Ctrl on which the control was placed on.  IE, the form that the control should be found on</param>
        /// <param name="sControlName">Unique name of the control... doesn't include the form name.  case insensitive.</param>
        /// <param name="sControlProperty">Property of the control to bind... String or Text typically.</param>
        /// <param name="pDestDataSource">Data Source of the object type that binds</param>
        /// <param name="sDataSourceProperty">Property of the data source which has the needed or wanted value.</param>
        /// <param name="ContextToBind">Context associating the Data source to the control</param>
        /// <returns>True if the control was found on the form, False otherwise.</returns>
        public static bool bindControlToListObjectFromItemList(Control pParentControl, string sControlName, string sControlProperty, Object pDestDataSource, string sDataSourceProperty, object pObjectList, string sDisplayMember, string sValueMember, BindingContext ContextToBind, bool bClearOriginalBinding)
        {
            // Does its work itself instead of delegating to the control overload, and unlike it
            // checks pDestDataSource for null before adding a binding.
            Binding pBind = null;            
            Control pTargetControl = null;

            pTargetControl = getControlByName(pParentControl, sControlName);
            if ((pTargetControl == null) || (!(pTargetControl is ListControl)))
            {
                return false;
            }
            // When pObjectList is null the control keeps its current DataSource and only the
            // member names change.
            if (bClearOriginalBinding)
            {
                pTargetControl.DataBindings.Clear();
            }
            (pTargetControl as ListControl).DisplayMember = sDisplayMember;
            (pTargetControl as ListControl).ValueMember = sValueMember;
            if (pObjectList != null)
            {
                (pTargetControl as ListControl).DataSource = pObjectList;
            }
            // The control's BindingContext is replaced before the binding is added, so the
            // binding's manager comes from ContextToBind, and controls given the same context
            // share one current position.
            pTargetControl.BindingContext = ContextToBind;
            if (pDestDataSource != null)
            {
                pBind = pTargetControl.DataBindings.Add(sControlProperty, pDestDataSource, sDataSourceProperty);
            }
            if (pBind != null)
            {
                pBind.DataSourceUpdateMode = DataSourceUpdateMode.OnPropertyChanged;                
                pBind.ControlUpdateMode = ControlUpdateMode.OnPropertyChanged;
            }
            return (pBind != null);
        }


        /// <summary>
        /// Displays a simple control to a listbox or combobox.
        /// </summary>
        /// <remarks>Looks for controls on the form, and their children.  GroupBoxes, Panels, etc are searched as well.</remarks>
        /// <param name="pParentControl">Parent Ctrl on which the control was placed on.  IE, the form that the control should be found on</param>
        /// <param name="sControlName">Unique name of the control... doesn't include the form name.  case insensitive.</param>
        /// <param name="sControlProperty">Property of the control to bind... String or Text typically.</param>
        /// <param name="pDestDataSource">Data Source of the object type that binds</param>
        /// <param name="sDataSourceProperty">Property of the data source which has the needed or wanted value.</param>
        /// <param name="ContextToBind">Context associating the Data source to the control</param>
        /// <returns>The binding (if bound)</returns>
        public static Binding bindControlToListObjectFromObjectList(Control pParentControl, string sControlName, string sControlProperty, Object pDestDataSource, string sDataSourceProperty, object pObjectList, string sDisplayMember, string sValueMember, BindingContext ContextToBind, bool bClearOriginalBinding)
        {
            // Returns the Binding itself; null when no control has the name or it is not a
            // ListControl.
            Binding pBind = null;
            Control pTargetControl = null;

            pTargetControl = getControlByName(pParentControl, sControlName);
            pBind = bindControlToListObjectFromObjectList(pTargetControl, sControlProperty, pDestDataSource, sDataSourceProperty, pObjectList, sDisplayMember, sValueMember, ContextToBind, bClearOriginalBinding);
            return pBind;
        }

        /// <summary>
        /// Displays a simple control to a listbox or combobox.
        /// </summary>
        /// <param name="pControl">Control to display the list to.</param>
        /// <param name="sControlProperty">Property of the control to bind... String or Text typically.</param>
        /// <param name="pDestDataSource">Data Source of the object type that binds</param>
        /// <param name="sDataSourceProperty">Property of the data source which has the needed or wanted value.</param>
        /// <param name="ContextToBind">Context associating the Data source to the control</param>
        /// <returns>The binding (if bound)</returns>
        public static Binding bindControlToListObjectFromObjectList(Control pControl, string sControlProperty, Object pDestDataSource, string sDataSourceProperty, object pObjectList, string sDisplayMember, string sValueMember, BindingContext ContextToBind, bool bClearOriginalBinding)
        {
            Binding pBind = null;
            // Null or non-ListControl targets return null before any binding is cleared or added.
            if ((pControl == null) || (!(pControl is ListControl)))
            {
                return null;
            }

            if (bClearOriginalBinding)
            {
                pControl.DataBindings.Clear();
            }
            (pControl as ListControl).DisplayMember = sDisplayMember;
            (pControl as ListControl).ValueMember = sValueMember;
            if (pObjectList != null)
            {
                (pControl as ListControl).DataSource = pObjectList;
            }
            pControl.BindingContext = ContextToBind;
            pBind = pControl.DataBindings.Add(sControlProperty, pDestDataSource, sDataSourceProperty);
            if (pBind != null)
            {
                pBind.DataSourceUpdateMode = DataSourceUpdateMode.OnPropertyChanged;
                pBind.ControlUpdateMode = ControlUpdateMode.OnPropertyChanged;
            }
            return pBind;
        }

        /// <summary>
        /// Displays a simple control to a listbox or combobox.
        /// </summary>
        /// <param name="pControl">Control to display the list to.</param>
        /// <param name="sControlProperty">Property of the control to bind... String or Text typically.</param>
        /// <param name="pDestDataSource">Data Source of the object type that binds</param>
        /// <param name="sDataSourceProperty">Property of the data source which has the needed or wanted value.</param>
        /// <param name="ContextToBind">Context associating the Data source to the control</param>
        /// <param name="pDataSourceUpdateMode">Behavior pattern setting, Update when data source changes, etc.</param>
        /// <param name="pCtrlUpdateMode">Behavior pattern setting, etc.</param>
        /// <returns>The binding (if bound)</returns>
        public static Binding bindControlToListObjectFromObjectList(Control pControl, string sControlProperty, Object pDestDataSource, string sDataSourceProperty, object pObjectList, string sDisplayMember, string sValueMember, BindingContext ContextToBind, bool bClearOriginalBinding, DataSourceUpdateMode pDataSourceUpdateMode, ControlUpdateMode pCtrlUpdateMode)
        {
            // Same as above with caller-chosen update modes.
            Binding pBind = null;
            if ((pControl == null) || (!(pControl is ListControl)))
            {
                return null;
            }

            if (bClearOriginalBinding)
            {
                pControl.DataBindings.Clear();
            }
            (pControl as ListControl).DisplayMember = sDisplayMember;
            (pControl as ListControl).ValueMember = sValueMember;
            if (pObjectList != null)
            {
                (pControl as ListControl).DataSource = pObjectList;
            }
            pControl.BindingContext = ContextToBind;
            pBind = pControl.DataBindings.Add(sControlProperty, pDestDataSource, sDataSourceProperty);
            if (pBind != null)
            {
                pBind.DataSourceUpdateMode = pDataSourceUpdateMode;
                pBind.ControlUpdateMode = pCtrlUpdateMode;
            }
            return pBind;
        }


        /// <summary>
        /// Finds or adds the desired tree node.
        /// </summary>
        /// <param name="sNodeName">Desired node name.</param>
        /// <param name="pParentNode">Which node to search nodes for</param>
        /// <returns>Node containing the name, or null if no parent node was given</returns>
        public static TreeNode FindTreeNodeByName(string sNodeName, TreeNode pParentNode)
        {
            // Searches only the parent and its direct children, not deeper levels, and matches on
            // Text rather than Name. When nothing matches, a child with that text is added and
            // returned, so repeated calls with the same name return the same node.
            TreeNode pRetNode = null;
            if (pParentNode == null)
            {
                return null;
            }

            if (pParentNode.Text == sNodeName)
            {
                return pParentNode;
            }

            foreach (TreeNode pNode in pParentNode.Nodes)
            {
                if (pNode.Text == sNodeName)
                {
                    pRetNode = pNode;
                    break;
                }
            }
            if (pRetNode == null)
            {
                pRetNode = pParentNode.Nodes.Add(sNodeName);
            }
            return pRetNode;
        }

        public static void resetBindingsForControl(Control pControl)
        {
            if ((pControl != null) && (pControl.DataBindings.Count > 0))
            {                
                // Bindings are copied out first because Clear empties the collection being read.
                // Re-adding each one makes it pull from its source again; a binding that fails to
                // re-add is dropped and stays off the control.
                Binding[] bindingsArray = new Binding[pControl.DataBindings.Count];                
                pControl.DataBindings.CopyTo(bindingsArray, 0);
                pControl.DataBindings.Clear();
                foreach(Binding ctrlBinding in bindingsArray)
                {
                    try
                    {
                        pControl.DataBindings.Add(ctrlBinding);
                    }
                    catch { }
                }                
            }
        }

        public static Dictionary<string, T> getDictionaryForEnum<T>()
        {
            // T must be an enum type, otherwise Enum.GetValues throws ArgumentException. Members
            // without a DescriptionAttribute are left out, and two members with the same
            // description make Dictionary.Add throw ArgumentException.
            Dictionary<string, T> descriptionDictionary = new Dictionary<string, T>();
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                // For example, a member Red marked [Description("Bright red")] gives the entry
                // "Bright red" → Red.
                FieldInfo field = typeof(T).GetField(value.ToString());
                DescriptionAttribute description = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (description != null)
                {
                    descriptionDictionary.Add(description.Description, value);
                }
            }
            return descriptionDictionary;

        }
        
    }
}
