using System;
using System.Drawing;
using System.Windows.Forms;


namespace MIROLIX.Data
{
    /// <summary>
    /// Shows one data set in a grid, or a message label in its place when the data set's grid is
    /// not to be shown.
    /// </summary>
    public class MIROLIX_DataSet_Data_Viewer : Form
    {
        private MIROLIX_DataSet m_pDataSet;


        public MIROLIX_DataSet DataSet
        {
            get { return m_pDataSet; }
            set
            {
                // A data set whose grid is not to be shown is never stored. The message label
                // covers the form, and the data set shown before stays assigned and subscribed.
                if (value != null && value.DataGridVisible == false)
                {
                    lblShowDataGridNotVisibleMessage.Visible = true;
                    lblShowDataGridNotVisibleMessage.BringToFront();
                    return;
                }


                // The data set shown before is let go, so its events reach this form no more.
                if (m_pDataSet != null)
                {
                    m_pDataSet.DataRefreshComplete -= new DataSet_DataRefresh_Complete(this._handleDataRefreshComplete);
                    m_pDataSet.RowDeleted -= new System.Data.DataRowChangeEventHandler(this._onGridRowDeleted);
                }
                m_pDataSet = value;
                // The count stays at this text until the data set raises DataRefreshComplete.
                lblDataSetRecordCount.Text = "(Waiting for refresh)";


                if (m_pDataSet != null)
                {
                    lblDataSetName.Text = DataSet.DataSource.Name + " - " + DataSet.Name;


                    // Removing before adding leaves at most one handler of this form on each
                    // event, even when the same data set is set again.
                    m_pDataSet.DataRefreshComplete -= new DataSet_DataRefresh_Complete(this._handleDataRefreshComplete);
                    m_pDataSet.DataRefreshComplete += new DataSet_DataRefresh_Complete(this._handleDataRefreshComplete);

                    m_pDataSet.RowDeleted -= new System.Data.DataRowChangeEventHandler(this._onGridRowDeleted);
                    m_pDataSet.RowDeleted += new System.Data.DataRowChangeEventHandler(this._onGridRowDeleted);


                    gridData.DataSource = m_pDataSet;


                    // One flag drives all four grid settings, so the grid is either fully editable
                    // or fully read-only.
                    bool bNotEditableOrReadOnly = !(m_pDataSet.DataGridEditable);


                    gridData.ReadOnly = bNotEditableOrReadOnly;
                    gridData.AllowUserToAddRows = !bNotEditableOrReadOnly;
                    gridData.AllowUserToDeleteRows = !bNotEditableOrReadOnly;
                    gridData.ShowEditingIcon = !bNotEditableOrReadOnly;


                    if (m_pDataSet.DataGridVisible)
                    {
                        gridData.Visible = m_pDataSet.DataGridVisible;
                        gridData.BringToFront();
                    }
                    else
                    {
                        lblShowDataGridNotVisibleMessage.Visible = true;
                        lblShowDataGridNotVisibleMessage.BringToFront();
                    }


                    // The record count label is updated by the DataRefreshComplete handler, not
                    // here.
                    m_pDataSet.refreshData_ForOnlyAssignedColumns(null, false, false);
                }
            }
        }


            private void _handleDataRefreshComplete(object sender, EventArgs e)
            {
                this._setRecordCount();
            }


        public MIROLIX_DataSet_Data_Viewer()
        {
            InitializeComponent();
        }


        private void _setRecordCount()
        {
            if (DataSet == null)
                return;


            lblDataSetRecordCount.Text = DataSet.RecordCount.ToString();
        }


        private void btnRefresh_Click(object sender, EventArgs e)
        {
            if (DataSet == null)
                return;


            DataSet.refreshData_ForOnlyAssignedColumns(null, false, false);
            DataSet.AcceptChanges();


            // The count is set directly as well as by the refresh event, so it shows after a
            // refresh even if no event is raised.
            this._setRecordCount();
        }


        private void btnCommit_Click(object sender, EventArgs e)
        {
            if (DataSet == null)
                return;


            DataSet.commitChangesToDataSource();
        }


        /// <summary>
        /// Paints a horizontal green gradient behind rows whose DataRow is Modified. Any exception
        /// while painting is swallowed, and the row is then drawn with the parts still set.
        /// </summary>
        private void gridData_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        {
            try
            {
                e.PaintParts &= DataGridViewPaintParts.All;


                // A row with no bound item keeps its default painting.
                if (gridData.Rows[e.RowIndex].DataBoundItem == null)
                    return;


                System.Data.DataRow pDataRow = (gridData.Rows[e.RowIndex].DataBoundItem as System.Data.DataRowView).Row;


                if (pDataRow == null)
                    return;


                // The cells' own background is left out so that the gradient filled below stays
                // visible.
                e.PaintParts &= ~DataGridViewPaintParts.Background;


                // The rectangle starts right of the row headers and ends at the last visible
                // column. With RowHeadersWidth 41, columns 300 wide and a scroll offset of 50, it
                // starts at x 41 and is 251 wide.
                Rectangle pBackgroundRect = new Rectangle(gridData.RowHeadersWidth, e.RowBounds.Top,
                                            gridData.Columns.GetColumnsWidth(DataGridViewElementStates.Visible)
                                            - gridData.HorizontalScrollingOffset + 1, e.RowBounds.Height);


                if (pDataRow.RowState == System.Data.DataRowState.Modified)
                {
                    using (System.Drawing.Brush gridBrush = new System.Drawing.Drawing2D.LinearGradientBrush(pBackgroundRect, System.Drawing.Color.Green, System.Drawing.Color.LightGreen, System.Drawing.Drawing2D.LinearGradientMode.Horizontal))
                    {
                        e.Graphics.FillRectangle(gridBrush, pBackgroundRect);
                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// Having a handler at all keeps the grid from showing its own error dialog, so cell values
        /// that fail to convert are dropped without notice.
        /// </summary>
        private void gridData_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }


        /// <summary>
        /// Each row the user leaves is committed to the data set.
        /// </summary>
        private void gridData_RowValidated(object sender, DataGridViewCellEventArgs e)
        {
            this._commitChangesToDataSet();
        }


        private void _onGridRowDeleted(object sender, System.EventArgs e)
        {
            this._commitChangesToDataSet();
        }


        private void _commitChangesToDataSet()
        {
            if (m_pDataSet != null)
            {
                // EndEdit first, so the value still being edited reaches the data set before its
                // changes are committed.
                gridData.EndEdit();
                m_pDataSet.commitDataViewerChanges();
            }
        }








        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            if ( disposing )
            {
                // Setting null removes this form's handlers from the data set's events.
                DataSet = null;
            }
            base.Dispose( disposing );
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridData = new System.Windows.Forms.DataGridView();
            this.pnlBottomFooter = new System.Windows.Forms.Panel();
            this.lblDataSetRecordCount = new System.Windows.Forms.Label();
            this.lblRecordCount_Static = new System.Windows.Forms.Label();
            this.pnlTopHeader = new System.Windows.Forms.Panel();
            this.lblDataSetName = new System.Windows.Forms.Label();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.lblShowDataGridNotVisibleMessage = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.gridData)).BeginInit();
            this.pnlBottomFooter.SuspendLayout();
            this.pnlTopHeader.SuspendLayout();
            this.SuspendLayout();
            // 
            // gridData
            // 
            this.gridData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridData.Location = new System.Drawing.Point(0, 32);
            this.gridData.MultiSelect = false;
            this.gridData.Name = "gridData";
            this.gridData.ReadOnly = true;
            this.gridData.Size = new System.Drawing.Size(808, 497);
            this.gridData.TabIndex = 0;
            this.gridData.RowValidated += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridData_RowValidated);
            this.gridData.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.gridData_DataError);
            // 
            // pnlBottomFooter
            // 
            this.pnlBottomFooter.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlBottomFooter.Controls.Add(this.lblDataSetRecordCount);
            this.pnlBottomFooter.Controls.Add(this.lblRecordCount_Static);
            this.pnlBottomFooter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottomFooter.Location = new System.Drawing.Point(0, 529);
            this.pnlBottomFooter.Name = "pnlBottomFooter";
            this.pnlBottomFooter.Size = new System.Drawing.Size(808, 28);
            this.pnlBottomFooter.TabIndex = 2;
            // 
            // lblDataSetRecordCount
            // 
            this.lblDataSetRecordCount.AutoSize = true;
            this.lblDataSetRecordCount.Location = new System.Drawing.Point(68, 6);
            this.lblDataSetRecordCount.Name = "lblDataSetRecordCount";
            this.lblDataSetRecordCount.Size = new System.Drawing.Size(13, 13);
            this.lblDataSetRecordCount.TabIndex = 1;
            this.lblDataSetRecordCount.Text = "--";
            // 
            // lblRecordCount_Static
            // 
            this.lblRecordCount_Static.AutoSize = true;
            this.lblRecordCount_Static.Location = new System.Drawing.Point(12, 6);
            this.lblRecordCount_Static.Name = "lblRecordCount_Static";
            this.lblRecordCount_Static.Size = new System.Drawing.Size(50, 13);
            this.lblRecordCount_Static.TabIndex = 0;
            this.lblRecordCount_Static.Text = "Records:";
            // 
            // pnlTopHeader
            // 
            this.pnlTopHeader.BackgroundImage = global::MIROLIX.Data.Properties.Resources.ToolbarFade_1;
            this.pnlTopHeader.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlTopHeader.Controls.Add(this.lblDataSetName);
            this.pnlTopHeader.Controls.Add(this.btnRefresh);
            this.pnlTopHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTopHeader.Location = new System.Drawing.Point(0, 0);
            this.pnlTopHeader.Name = "pnlTopHeader";
            this.pnlTopHeader.Size = new System.Drawing.Size(808, 32);
            this.pnlTopHeader.TabIndex = 1;
            // 
            // lblDataSetName
            // 
            this.lblDataSetName.BackColor = System.Drawing.Color.Transparent;
            this.lblDataSetName.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblDataSetName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDataSetName.Location = new System.Drawing.Point(42, 0);
            this.lblDataSetName.Name = "lblDataSetName";
            this.lblDataSetName.Size = new System.Drawing.Size(754, 32);
            this.lblDataSetName.TabIndex = 1;
            this.lblDataSetName.Text = "[*DataSetName*]";
            this.lblDataSetName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnRefresh
            // 
            this.btnRefresh.BackColor = System.Drawing.Color.White;
            this.btnRefresh.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnRefresh.FlatAppearance.BorderSize = 0;
            this.btnRefresh.Image = global::MIROLIX.Data.Properties.Resources.btnRefresh;
            this.btnRefresh.Location = new System.Drawing.Point(0, 0);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(42, 32);
            this.btnRefresh.TabIndex = 0;
            this.btnRefresh.UseVisualStyleBackColor = false;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // lblShowDataGridNotVisibleMessage
            // 
            this.lblShowDataGridNotVisibleMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblShowDataGridNotVisibleMessage.Enabled = false;
            this.lblShowDataGridNotVisibleMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblShowDataGridNotVisibleMessage.ForeColor = System.Drawing.Color.LightGray;
            this.lblShowDataGridNotVisibleMessage.Location = new System.Drawing.Point(0, 32);
            this.lblShowDataGridNotVisibleMessage.Name = "lblShowDataGridNotVisibleMessage";
            this.lblShowDataGridNotVisibleMessage.Size = new System.Drawing.Size(808, 497);
            this.lblShowDataGridNotVisibleMessage.TabIndex = 3;
            this.lblShowDataGridNotVisibleMessage.Text = "This data type is not viewable.";
            this.lblShowDataGridNotVisibleMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // MIROLIX_DataSet_Data_Viewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(808, 557);
            this.Controls.Add(this.lblShowDataGridNotVisibleMessage);
            this.Controls.Add(this.gridData);
            this.Controls.Add(this.pnlTopHeader);
            this.Controls.Add(this.pnlBottomFooter);
            this.Name = "MIROLIX_DataSet_Data_Viewer";
            this.Text = "MIROLIX_DataSet_Data_Viewer";
            ((System.ComponentModel.ISupportInitialize)(this.gridData)).EndInit();
            this.pnlBottomFooter.ResumeLayout(false);
            this.pnlBottomFooter.PerformLayout();
            this.pnlTopHeader.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion


        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView gridData;
        private System.Windows.Forms.Panel pnlTopHeader;
        private System.Windows.Forms.Panel pnlBottomFooter;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Label lblDataSetRecordCount;
        private System.Windows.Forms.Label lblRecordCount_Static;
        private System.Windows.Forms.Label lblDataSetName;
        private System.Windows.Forms.Label lblShowDataGridNotVisibleMessage;
    }
}
