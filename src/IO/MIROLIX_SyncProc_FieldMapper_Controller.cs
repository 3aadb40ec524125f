using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using MIROLIX.Helpers;
using MIROLIX.Data;

namespace MIROLIX.IO
{
	public class MIROLIX_SyncProc_FieldMapper_Controller
	{
		public MIROLIX_SyncProc_FieldMapper_Controller()
		{

		}

		/*********************************************************/
		/***************    PUBLIC - PROPERTIES    ***************/
		/*********************************************************/
		public Form EditForm
		{
			get
			{
				return m_pEditForm;
			}
			set
			{
				m_pEditForm = value;
				// Assigning the form rebuilds the grid immediately.
				initFormController();
			}
		}

		public MIROLIX_SyncProcess SyncProcess
		{
			get
			{
				return m_pSyncProc;
			}
			set
			{
				// A previously assigned process is let go, so its changes no longer rebind the grid.
				if (m_pSyncProc != null)
				{
					m_pSyncProc.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(_handleSyncProcess_PropertyChanged);
				}
				m_pSyncProc = value;

				// Removing before adding keeps a single subscription when the same process is
				// assigned again. SyncProcess must not be null here.
				SyncProcess.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(_handleSyncProcess_PropertyChanged);
				SyncProcess.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_handleSyncProcess_PropertyChanged);

				_bindMapperGridToDataSets();
			}
		}

		public bool ShowAdvancedColumn
		{
			get
			{
				if (SyncProcess == null)
				{
					return false;
				}
				return SyncProcess.ShowAdvancedMappings;
			}
			set
			{
				if (SyncProcess == null)
				{
					return;
				}
				SyncProcess.ShowAdvancedMappings = value;

				// The grid is looked up by control name, so the form must contain a DataGridView
				// called "gridFieldMapper".
				DataGridView dataGrid = (DataGridView)MIROLIX_FormHelper.getControlByName(m_pEditForm, "gridFieldMapper");
				if (dataGrid == null)
				{
					return;
				}

				if (SyncProcess.ShowAdvancedMappings)
				{
					// The action column is added or removed in place rather than rebuilding the
					// whole grid.
					if (!dataGrid.Columns.Contains(m_pDestActionColumn))
					{
						dataGrid.Columns.Add(m_pDestActionColumn);
					}
				}
				else
				{
					if (dataGrid.Columns.Contains(m_pDestActionColumn))
					{
						dataGrid.Columns.Remove(m_pDestActionColumn);
					}
				}
			}
		}



		/*********************************************************/
		/******************    PUBLIC - METHODS    *******************/
		/*********************************************************/
		public void initFormController()
		{
			_bindMapperGridToDataSets();
		}

		public void removeSelectedFieldMapping()
		{
		}



		/*********************************************************/
		/****************    PRIVATE - METHODS    ********************/
		/*********************************************************/
		/// <summary>
		/// Handles property changed, in particular, for when the 
		/// data sets of the sync sprocess are changed, which means
		/// we have to rebind the mapper grid.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _handleSyncProcess_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Other property changes are ignored.
			if (e.PropertyName.Equals("DataSet_Source") ||
				e.PropertyName.Equals("DataSet_Dest") ||
				e.PropertyName.Equals("Columns"))
			{
				_bindMapperGridToDataSets();
			}
		}


		private void _bindMapperGridToDataSets()
		{
			// With no form or no grid, nothing is bound.
			DataGridView dataGrid = (DataGridView)MIROLIX_FormHelper.getControlByName(m_pEditForm, "gridFieldMapper");

			if (dataGrid == null)
			{
				return;
			}

			dataGrid.EditMode = DataGridViewEditMode.EditOnEnter;
			dataGrid.AutoGenerateColumns = false;
			// Columns are always cleared first, so every rebind starts from an empty grid even
			// when no process is set.
			dataGrid.Columns.Clear();

			if (SyncProcess == null)
			{
				return;
			}

			// Display the advanced mappings checkbox when advanced
			// mappings are available.
			MIROLIX_FormHelper.bindControlToSimpleObject(m_pEditForm, "chkAdvancedMap", "Visible",
				SyncProcess, "AdvancedMappingsAvailable", new BindingContext(), true);
			// Place the value of the ShowAdvancedColumn (whether advanced 
			// columns should be shown) in the checked property of the 
			// checkbox.
			MIROLIX_FormHelper.bindControlToSimpleObject(m_pEditForm, "chkAdvancedMap", "Checked",
				this, "ShowAdvancedColumn", new BindingContext(), false);

			// Enable or Disable the Show Advanced checkbox based on the value
			// of the whether mappings exist.
			MIROLIX_FormHelper.bindControlToSimpleObject(m_pEditForm, "chkAdvancedMap", "Enabled",
				SyncProcess, "MappingsExist", new BindingContext(), false);

			dataGrid.DataSource = SyncProcess.FieldMappings;
			dataGrid.Columns.Clear();	// For some reason the binding add a sourcefield column.
										// might as well clear it now since we are going to add
										// our own columns.

			if (SyncProcess.DataSet_Source == null)
			{
				return;
			}

			// Source Field column
			if (SyncProcess.DataSet_Source.Columns != null && SyncProcess.DataSet_Source.Columns.Count > 0)
			{
				MIROLIX_DataGridComboBoxColumn comboSourceField = new MIROLIX_DataGridComboBoxColumn();
				comboSourceField.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
				comboSourceField.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
				comboSourceField.ValueType = typeof(DataColumn);
				comboSourceField.DataPropertyName = "SourceField";
				comboSourceField.DisplayMember = "ColumnName";
				if (!SyncProcess.IsLiveProcess)
				{
					comboSourceField.HeaderText = "Source Field";
				}
				else
				{
					comboSourceField.HeaderText = "Data Source Field";
				}
				// Half the grid width, less a small margin.
				comboSourceField.Width = (dataGrid.Width - 10) / 2;
				foreach (DataColumn pColumn in SyncProcess.DataSet_Source.Columns)
				{
					// Columns flagged as non-mappable are left out of the choices; unflagged
					// columns are included.
					if (!pColumn.ExtendedProperties.Contains(MIROLIX_DataSet.COL_EXTENDEDPROP_NONMAPPABLE) ||
						(Boolean)pColumn.ExtendedProperties[MIROLIX_DataSet.COL_EXTENDEDPROP_NONMAPPABLE] == false)
					{
						comboSourceField.Items.Add(pColumn);
					}
				}
				dataGrid.Columns.Add(comboSourceField);
			}

			// Without a destination data set the action column is never created, so
			// m_pDestActionColumn keeps whatever it held before.
			if (SyncProcess.DataSet_Dest == null)
			{
				return;
			}

			// Dest Field column
			if (SyncProcess.DataSet_Dest.Columns != null && SyncProcess.DataSet_Dest.Columns.Count > 0)
			{
				MIROLIX_DataGridComboBoxColumn comboDestField = new MIROLIX_DataGridComboBoxColumn();
				comboDestField.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
				comboDestField.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
				comboDestField.DisplayMember = "ColumnName";
				comboDestField.ValueType = typeof(DataColumn);
				comboDestField.DataPropertyName = "DestField";
				comboDestField.HeaderText = "Destination Field";
				if (!SyncProcess.IsLiveProcess)
				{
					comboDestField.HeaderText = "Destination Field";
				}
				else
				{
					comboDestField.HeaderText = "TracerPlus Field";
				}
				comboDestField.Width = 200;
				foreach (DataColumn pColumn in SyncProcess.DataSet_Dest.Columns)
				{
					if (!pColumn.ExtendedProperties.Contains(MIROLIX_DataSet.COL_EXTENDEDPROP_NONMAPPABLE) ||
						(Boolean)pColumn.ExtendedProperties[MIROLIX_DataSet.COL_EXTENDEDPROP_NONMAPPABLE] == false)
					{
						comboDestField.Items.Add(pColumn);
					}
				}
				dataGrid.Columns.Add(comboDestField);
			}

			// Destination Field Action column
			m_pDestActionColumn = new DataGridViewComboBoxColumn();
			m_pDestActionColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			m_pDestActionColumn.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
			m_pDestActionColumn.DataSource = Enum.GetValues(typeof(eMIROLIX_DestinationFieldAction));
			m_pDestActionColumn.ValueType = typeof(eMIROLIX_DestinationFieldAction);
			m_pDestActionColumn.DataPropertyName = "DestFieldAction";
			m_pDestActionColumn.HeaderText = "Destination Field Action";
			m_pDestActionColumn.Width = 200;
			// Determine if should add this column
			if (SyncProcess.ShowAdvancedMappings)
			{
				dataGrid.Columns.Add(m_pDestActionColumn);
			}

			dataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
		}


		private void _handleCurrentDataSourceChanged(object sender, EventArgs e)
		{
		}

		private void _bindDataSet()
		{
		}

		private void _refreshDataSetBindingSource()
		{
		}

		/*********************************************************/
		/***********    PRIVATE MEMBER    ********************/
		/*********************************************************/
		private Form m_pEditForm;
		private MIROLIX_SyncProcess m_pSyncProc;

		private DataGridViewComboBoxColumn m_pDestActionColumn;
		private bool m_bShowAdvancedColumn;

	}
}
