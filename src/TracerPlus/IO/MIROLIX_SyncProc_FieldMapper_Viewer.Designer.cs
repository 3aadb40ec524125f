namespace MIROLIX.TracerPlus.IO
{
    partial class MIROLIX_SyncProc_FieldMapper_Viewer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.gridFieldMapper = new System.Windows.Forms.DataGridView();
            this.grpFieldMappings = new System.Windows.Forms.GroupBox();
            this.pnlTopFieldMapToolbar = new System.Windows.Forms.Panel();
            this.chkAdvancedMap = new System.Windows.Forms.CheckBox();
            this.pnlToolbarDivider = new System.Windows.Forms.Panel();
            this.btnRefreshMappings = new System.Windows.Forms.Button();
            this.btnClearMappings = new System.Windows.Forms.Button();
            this.btnSource_MoveDown = new System.Windows.Forms.Button();
            this.btnSource_MoveUp = new System.Windows.Forms.Button();
            this.btnAddMapping = new System.Windows.Forms.Button();
            this.btnRemoveMapping = new System.Windows.Forms.Button();
            this.tipFieldMapper = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.gridFieldMapper)).BeginInit();
            this.grpFieldMappings.SuspendLayout();
            this.pnlTopFieldMapToolbar.SuspendLayout();
            this.SuspendLayout();
            // 
            // gridFieldMapper
            // 
            this.gridFieldMapper.AllowUserToAddRows = false;
            this.gridFieldMapper.AllowUserToResizeRows = false;
            this.gridFieldMapper.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.gridFieldMapper.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridFieldMapper.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridFieldMapper.Location = new System.Drawing.Point(10, 53);
            this.gridFieldMapper.MinimumSize = new System.Drawing.Size(0, 100);
            this.gridFieldMapper.Name = "gridFieldMapper";
            this.gridFieldMapper.RowHeadersWidth = 25;
            this.gridFieldMapper.Size = new System.Drawing.Size(592, 193);
            this.gridFieldMapper.TabIndex = 0;
            // 
            // grpFieldMappings
            // 
            this.grpFieldMappings.Controls.Add(this.gridFieldMapper);
            this.grpFieldMappings.Controls.Add(this.pnlTopFieldMapToolbar);
            this.grpFieldMappings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpFieldMappings.Location = new System.Drawing.Point(0, 0);
            this.grpFieldMappings.MinimumSize = new System.Drawing.Size(400, 100);
            this.grpFieldMappings.Name = "grpFieldMappings";
            this.grpFieldMappings.Padding = new System.Windows.Forms.Padding(10);
            this.grpFieldMappings.Size = new System.Drawing.Size(612, 256);
            this.grpFieldMappings.TabIndex = 8;
            this.grpFieldMappings.TabStop = false;
            this.grpFieldMappings.Text = "Source and Destination Field Mappings";
            this.grpFieldMappings.SizeChanged += new System.EventHandler(this.grpFieldMappings_SizeChanged);
            // 
            // pnlTopFieldMapToolbar
            // 
            this.pnlTopFieldMapToolbar.BackgroundImage = MIROLIX.Data.Properties.Resources.ToolbarFade_1;
            this.pnlTopFieldMapToolbar.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlTopFieldMapToolbar.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlTopFieldMapToolbar.Controls.Add(this.chkAdvancedMap);
            this.pnlTopFieldMapToolbar.Controls.Add(this.pnlToolbarDivider);
            this.pnlTopFieldMapToolbar.Controls.Add(this.btnRefreshMappings);
            this.pnlTopFieldMapToolbar.Controls.Add(this.btnClearMappings);
            this.pnlTopFieldMapToolbar.Controls.Add(this.btnSource_MoveDown);
            this.pnlTopFieldMapToolbar.Controls.Add(this.btnSource_MoveUp);
            this.pnlTopFieldMapToolbar.Controls.Add(this.btnAddMapping);
            this.pnlTopFieldMapToolbar.Controls.Add(this.btnRemoveMapping);
            this.pnlTopFieldMapToolbar.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTopFieldMapToolbar.Location = new System.Drawing.Point(10, 23);
            this.pnlTopFieldMapToolbar.Name = "pnlTopFieldMapToolbar";
            this.pnlTopFieldMapToolbar.Size = new System.Drawing.Size(592, 30);
            this.pnlTopFieldMapToolbar.TabIndex = 7;
            // 
            // chkAdvancedMap
            // 
            this.chkAdvancedMap.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkAdvancedMap.AutoSize = true;
            this.chkAdvancedMap.BackColor = System.Drawing.Color.Transparent;
            this.chkAdvancedMap.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkAdvancedMap.Location = new System.Drawing.Point(441, 6);
            this.chkAdvancedMap.Name = "chkAdvancedMap";
            this.chkAdvancedMap.Size = new System.Drawing.Size(146, 17);
            this.chkAdvancedMap.TabIndex = 8;
            this.chkAdvancedMap.Text = "Show Advanced Settings";
            this.chkAdvancedMap.UseVisualStyleBackColor = false;
            // 
            // pnlToolbarDivider
            // 
            this.pnlToolbarDivider.BackColor = System.Drawing.Color.LightSlateGray;
            this.pnlToolbarDivider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlToolbarDivider.Location = new System.Drawing.Point(142, 3);
            this.pnlToolbarDivider.Name = "pnlToolbarDivider";
            this.pnlToolbarDivider.Size = new System.Drawing.Size(1, 22);
            this.pnlToolbarDivider.TabIndex = 7;
            // 
            // btnRefreshMappings
            // 
            this.btnRefreshMappings.BackColor = System.Drawing.Color.Transparent;
            this.btnRefreshMappings.FlatAppearance.BorderSize = 0;
            this.btnRefreshMappings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRefreshMappings.Image = MIROLIX.Data.Properties.Resources.reset_default_btn;
            this.btnRefreshMappings.Location = new System.Drawing.Point(150, 2);
            this.btnRefreshMappings.Name = "btnRefreshMappings";
            this.btnRefreshMappings.Size = new System.Drawing.Size(28, 23);
            this.btnRefreshMappings.TabIndex = 6;
            this.btnRefreshMappings.UseVisualStyleBackColor = false;
            this.btnRefreshMappings.Click += new System.EventHandler(this.btnRefreshMappings_Click);
            // 
            // btnClearMappings
            // 
            this.btnClearMappings.BackColor = System.Drawing.Color.Transparent;
            this.btnClearMappings.FlatAppearance.BorderSize = 0;
            this.btnClearMappings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClearMappings.Image = MIROLIX.Data.Properties.Resources.Trash;
            this.btnClearMappings.Location = new System.Drawing.Point(184, 2);
            this.btnClearMappings.Name = "btnClearMappings";
            this.btnClearMappings.Size = new System.Drawing.Size(28, 23);
            this.btnClearMappings.TabIndex = 5;
            this.btnClearMappings.UseVisualStyleBackColor = false;
            this.btnClearMappings.Click += new System.EventHandler(this.btnClearMappings_Click);
            // 
            // btnSource_MoveDown
            // 
            this.btnSource_MoveDown.BackColor = System.Drawing.Color.Transparent;
            this.btnSource_MoveDown.FlatAppearance.BorderSize = 0;
            this.btnSource_MoveDown.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSource_MoveDown.Image = MIROLIX.Data.Properties.Resources.ArrowDown;
            this.btnSource_MoveDown.Location = new System.Drawing.Point(108, 2);
            this.btnSource_MoveDown.Name = "btnSource_MoveDown";
            this.btnSource_MoveDown.Size = new System.Drawing.Size(28, 23);
            this.btnSource_MoveDown.TabIndex = 4;
            this.btnSource_MoveDown.UseVisualStyleBackColor = false;
            this.btnSource_MoveDown.Click += new System.EventHandler(this.btnSource_MoveDown_Click);
            // 
            // btnSource_MoveUp
            // 
            this.btnSource_MoveUp.BackColor = System.Drawing.Color.Transparent;
            this.btnSource_MoveUp.FlatAppearance.BorderSize = 0;
            this.btnSource_MoveUp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSource_MoveUp.Image = MIROLIX.Data.Properties.Resources.ArrowUp;
            this.btnSource_MoveUp.Location = new System.Drawing.Point(74, 2);
            this.btnSource_MoveUp.Name = "btnSource_MoveUp";
            this.btnSource_MoveUp.Size = new System.Drawing.Size(28, 23);
            this.btnSource_MoveUp.TabIndex = 3;
            this.btnSource_MoveUp.UseVisualStyleBackColor = false;
            this.btnSource_MoveUp.Click += new System.EventHandler(this.btnSource_MoveUp_Click);
            // 
            // btnAddMapping
            // 
            this.btnAddMapping.BackColor = System.Drawing.Color.Transparent;
            this.btnAddMapping.FlatAppearance.BorderSize = 0;
            this.btnAddMapping.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAddMapping.Image = MIROLIX.Data.Properties.Resources.btnPlus;
            this.btnAddMapping.Location = new System.Drawing.Point(6, 3);
            this.btnAddMapping.Name = "btnAddMapping";
            this.btnAddMapping.Size = new System.Drawing.Size(28, 23);
            this.btnAddMapping.TabIndex = 1;
            this.btnAddMapping.UseVisualStyleBackColor = false;
            this.btnAddMapping.Click += new System.EventHandler(this.btnAddMapping_Click);
            // 
            // btnRemoveMapping
            // 
            this.btnRemoveMapping.BackColor = System.Drawing.Color.Transparent;
            this.btnRemoveMapping.FlatAppearance.BorderSize = 0;
            this.btnRemoveMapping.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRemoveMapping.Image = MIROLIX.Data.Properties.Resources.tbbDeleteControl;
            this.btnRemoveMapping.Location = new System.Drawing.Point(40, 3);
            this.btnRemoveMapping.Name = "btnRemoveMapping";
            this.btnRemoveMapping.Size = new System.Drawing.Size(28, 23);
            this.btnRemoveMapping.TabIndex = 0;
            this.btnRemoveMapping.UseVisualStyleBackColor = false;
            this.btnRemoveMapping.Click += new System.EventHandler(this.btnRemoveMapping_Click);
            // 
            // MIROLIX_SyncProc_FieldMapper_Viewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(612, 256);
            this.Controls.Add(this.grpFieldMappings);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MIROLIX_SyncProc_FieldMapper_Viewer";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "MIROLIX_SyncProc_FieldMapper_Viewer";
            ((System.ComponentModel.ISupportInitialize)(this.gridFieldMapper)).EndInit();
            this.grpFieldMappings.ResumeLayout(false);
            this.pnlTopFieldMapToolbar.ResumeLayout(false);
            this.pnlTopFieldMapToolbar.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView gridFieldMapper;
        private System.Windows.Forms.Button btnSource_MoveDown;
        private System.Windows.Forms.Button btnSource_MoveUp;
        private System.Windows.Forms.Panel pnlTopFieldMapToolbar;
        private System.Windows.Forms.Button btnRemoveMapping;
        private System.Windows.Forms.Button btnAddMapping;
        private System.Windows.Forms.GroupBox grpFieldMappings;
        private System.Windows.Forms.Button btnClearMappings;
        private System.Windows.Forms.Button btnRefreshMappings;
        private System.Windows.Forms.Panel pnlToolbarDivider;
        private System.Windows.Forms.ToolTip tipFieldMapper;
        private System.Windows.Forms.CheckBox chkAdvancedMap;
    }
}
