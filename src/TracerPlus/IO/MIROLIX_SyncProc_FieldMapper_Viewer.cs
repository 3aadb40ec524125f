/*
 * Shows a process's field mappings in a grid and passes each toolbar action on to the sync process
 * held by the controller. The constructor creates the controller and gives it a back-reference to
 * this form. Every handler reaches the data through Controller.SyncProcess and returns quietly
 * when either is null. Grid rows are bound to MIROLIX_SyncFieldMapping items, and handlers act on
 * whole selected rows or on single cells. In cell mode, column 0 is the source side and any other
 * column the destination side. Clear and reset ask for confirmation only when mappings already
 * exist.
 */
using System;
using System.Windows.Forms;
using MIROLIX.IO;
using System.Data;

namespace MIROLIX.TracerPlus.IO
{
    // Note: The 'View' part of the MVC pattern...

    public partial class MIROLIX_SyncProc_FieldMapper_Viewer : Form
    {
        /// <summary>
        /// Backing field for Controller; the setter accepts null, which is why every handler checks
        /// it before use.
        /// </summary>
        MIROLIX_SyncProc_FieldMapper_Controller m_pController = null;

        #region Public members

        /// <summary>
        /// Write-only; replaces the group box caption above the grid.
        /// </summary>
        public string GroupBoxCaption
        {
            set
            {
                this.grpFieldMappings.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the controller.
        /// </summary>
        /// <value>The controller.</value>
        public MIROLIX_SyncProc_FieldMapper_Controller Controller
        {
            get
            {
                return m_pController;
            }
            set
            {
                m_pController = value;
            }
        }

        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// InitializeComponent must run first, because the tooltip setup and the controller's
        /// back-reference both use controls it creates.
        /// </summary>
        public MIROLIX_SyncProc_FieldMapper_Viewer()
        {
            InitializeComponent();

            Controller = new MIROLIX_SyncProc_FieldMapper_Controller();
            Controller.EditForm = this;

            _initToolTip();
        }

        /// <summary>
        /// Tooltip texts come from the resource strings of the shared data project.
        /// </summary>
        private void _initToolTip()
        {
            this.tipFieldMapper.SetToolTip(btnAddMapping, MIROLIX.Data.Properties.Resources.STR_HINT_ADDMAPPING);
            this.tipFieldMapper.SetToolTip(btnRemoveMapping, MIROLIX.Data.Properties.Resources.STR_HINT_REMOVEMAPPING);
            this.tipFieldMapper.SetToolTip(btnSource_MoveUp, MIROLIX.Data.Properties.Resources.STR_HINT_MOVEMAPPINGUP);
            this.tipFieldMapper.SetToolTip(btnSource_MoveDown, MIROLIX.Data.Properties.Resources.STR_HINT_MOVEMAPPINGDOWN);
            this.tipFieldMapper.SetToolTip(btnClearMappings, MIROLIX.Data.Properties.Resources.STR_HINT_CLEARMAPPINGS);
            this.tipFieldMapper.SetToolTip(btnRefreshMappings, MIROLIX.Data.Properties.Resources.STR_HINT_RESETMAPPINGS);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// A row selection takes priority and removes each selected row's whole mapping. Only with
        /// no full rows selected are cells considered, and each cell clears just one side of its
        /// row's mapping.
        /// </summary>
        private void btnRemoveMapping_Click(object sender, EventArgs e)
        {
            if (Controller == null)
                return;

            if (Controller.SyncProcess == null)
                return;
            
            if (gridFieldMapper.SelectedRows.Count > 0)
            {
                foreach(DataGridViewRow pRow in gridFieldMapper.SelectedRows)
                {
                    MIROLIX_SyncFieldMapping pMap = pRow.DataBoundItem as MIROLIX_SyncFieldMapping;
                    if (pMap != null)
                    {
                        Controller.SyncProcess.removeFieldMapping(pMap);
                    }
                }
            }
            else if (gridFieldMapper.SelectedCells.Count > 0)
            {
                // Remove the selected field mapping item(s)...

                foreach (DataGridViewCell pCell in gridFieldMapper.SelectedCells)
                {
                    // Only cells whose value is a DataColumn hold a field; empty cells or other
                    // values are skipped.
                    DataColumn pCol = pCell.Value as DataColumn;

                    if (pCol != null)
                    {
                        MIROLIX_SyncFieldMapping pMap = gridFieldMapper.Rows[pCell.RowIndex].DataBoundItem as MIROLIX_SyncFieldMapping;

                        // Column 0 is the source side; every other column index is treated as the
                        // destination side.
                        if (pCell.ColumnIndex == 0)
                        {
                            Controller.SyncProcess.removeSourceFieldFromMapping(pMap);
                        }
                        else
                        {
                            Controller.SyncProcess.removeDestinationFieldFromMapping(pMap);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends a new mapping through the sync process; the grid is expected to show it through
        /// its binding.
        /// </summary>
        private void btnAddMapping_Click(object sender, EventArgs e)
        {
            if (Controller == null)
                return;

            if (Controller.SyncProcess == null)
                return;

            Controller.SyncProcess.addFieldMapping();
        }

        /// <summary>
        /// Acts only when exactly one row, or failing that exactly one cell, is selected; any
        /// multiple selection does nothing.
        /// </summary>
        private void btnSource_MoveUp_Click(object sender, EventArgs e)
        {
            if (Controller == null)
                return;

            if (Controller.SyncProcess == null)
                return;

            if (gridFieldMapper.SelectedRows.Count == 1)
            {
                // Move the display cursor up the list of databound items for the registered Form...

                MIROLIX_SyncFieldMapping pMap = gridFieldMapper.SelectedRows[0].DataBoundItem as MIROLIX_SyncFieldMapping;
                // The row is deselected before the move, so after a successful move only the row
                // at the new index is selected. If the bound item is not a mapping, the row simply
                // stays unselected.
                gridFieldMapper.SelectedRows[0].Selected = false;

                if (pMap != null)
                {
                    // The returned value is the mapping's new row index; -1 skips reselection,
                    // leaving nothing selected.
                    int iIndex = Controller.SyncProcess.moveFieldMappingUp(pMap);

                    if (iIndex != -1)
                    {
                        gridFieldMapper.Rows[iIndex].Selected = true;
                        // Setting CurrentCell to column 0 of the new row keeps the focus on the
                        // mapping that moved.
                        gridFieldMapper.CurrentCell = gridFieldMapper.Rows[iIndex].Cells[0];
                    }
                }
            }
            else if (gridFieldMapper.SelectedCells.Count == 1)
            {
                int iRowIndex = gridFieldMapper.SelectedCells[0].RowIndex;
                int iColIndex = gridFieldMapper.SelectedCells[0].ColumnIndex;

                // Unlike the row branch, pMap is passed on here without a null check.
                MIROLIX_SyncFieldMapping pMap = gridFieldMapper.Rows[iRowIndex].DataBoundItem as MIROLIX_SyncFieldMapping;

                int iIndex = -1;

                // Call the function to decrease one of the indexes depending on the selected column...

                if (iColIndex == 0)
                {
                    iIndex = Controller.SyncProcess.moveSourceFieldMappingUp(pMap);
                }
                else
                {
                    iIndex = Controller.SyncProcess.moveDestinationFieldMappingUp(pMap);
                }

                if (iIndex != -1)
                {
                    // Keeping the same column lets repeated clicks keep moving the same side. For
                    // example, a cell at row 3, column 1 that moves up to index 2 becomes the
                    // current cell at row 2, column 1.
                    gridFieldMapper.CurrentCell = gridFieldMapper.Rows[iIndex].Cells[iColIndex];
                }
            }
        }

        /// <summary>
        /// Mirrors the move-up handler, calling the Down variants for the whole mapping, the source
        /// side or the destination side.
        /// </summary>
        private void btnSource_MoveDown_Click(object sender, EventArgs e)
        {
            if (Controller == null)
                return;

            if (Controller.SyncProcess == null)
                return;

            if (gridFieldMapper.SelectedRows.Count == 1)
            {
                // Move the display cursor down the list of databound items for the registered Form...

                MIROLIX_SyncFieldMapping pMap = gridFieldMapper.SelectedRows[0].DataBoundItem as MIROLIX_SyncFieldMapping;
                gridFieldMapper.SelectedRows[0].Selected = false;

                if (pMap != null)
                {
                    int iIndex = Controller.SyncProcess.moveFieldMappingDown(pMap);

                    if (iIndex != -1)
                    {
                        gridFieldMapper.Rows[iIndex].Selected = true;
                        gridFieldMapper.CurrentCell = gridFieldMapper.Rows[iIndex].Cells[0];
                    }
                }
            }
            else if (gridFieldMapper.SelectedCells.Count == 1)
            {
                int iRowIndex = gridFieldMapper.SelectedCells[0].RowIndex;
                int iColIndex = gridFieldMapper.SelectedCells[0].ColumnIndex;

                MIROLIX_SyncFieldMapping pMap = gridFieldMapper.Rows[iRowIndex].DataBoundItem as MIROLIX_SyncFieldMapping;

                int iIndex = -1;

                // Call the function to increase one of the indexes depending on the selected column...

                if (iColIndex == 0)
                {
                    iIndex = Controller.SyncProcess.moveSourceFieldMappingDown(pMap);
                }
                else
                {
                    iIndex = Controller.SyncProcess.moveDestinationFieldMappingDown(pMap);
                }

                if (iIndex != -1)
                {
                    gridFieldMapper.CurrentCell = gridFieldMapper.Rows[iIndex].Cells[iColIndex];
                }
            }
        }

        /// <summary>
        /// Repaints the grid whenever the group box is resized.
        /// </summary>
        private void grpFieldMappings_SizeChanged(object sender, EventArgs e)
        {
            this.gridFieldMapper.Refresh();
        }

        /// <summary>
        /// A null mapping list aborts; an empty list is cleared without a prompt, since there is
        /// nothing to lose.
        /// </summary>
        private void btnClearMappings_Click(object sender, EventArgs e)
        {
            if (Controller == null) {
                return;
            }

            if (Controller.SyncProcess == null) {
                return;
            }

            if (Controller.SyncProcess.FieldMappings == null) {
                return;
            }

            if (Controller.SyncProcess.FieldMappings.Count > 0)
            {
                // A Yes/No box returns only Yes or No, so any answer other than No goes on to
                // clear.
                DialogResult rslt = MessageBox.Show("Are you sure you want to clear all the field mappings?", "Confirmation", MessageBoxButtons.YesNo);
                if (rslt == DialogResult.No) {
                    return;
                }                
            }

            Controller.SyncProcess.clearAllFieldMappings();
        }

        /// <summary>
        /// Same guards and confirmation as clearing, but the mappings are rebuilt to their defaults
        /// rather than emptied.
        /// </summary>
        private void btnRefreshMappings_Click(object sender, EventArgs e)
        {
            if (Controller == null) {
                return;
            }

            if (Controller.SyncProcess == null) {
                return;
            }

            if (Controller.SyncProcess.FieldMappings == null) {
                return;
            }

            if (Controller.SyncProcess.FieldMappings.Count > 0)
            {
                DialogResult rslt = MessageBox.Show("Are you sure you want to reset the field mappings to default?", "Confirmation", MessageBoxButtons.YesNo);
                if (rslt == DialogResult.No) {
                    return;
                }

            }

            // Runs after Yes, or straight away when the list is empty, so an empty list receives
            // defaults without a prompt.
            Controller.SyncProcess.createDefaultMappings();
        }

        #endregion
    }
}
