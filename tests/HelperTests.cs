/*
 * Exercises the event logger, the WinForms helpers, grid columns, the field mapper and data set
 * viewers, data source settings, the provider filter list and an IP device. Logger builds a logger
 * writing a fixed file name into a temp folder, and ReadShared reads that file while the logger
 * may still have it open. The UI tests create real forms and show them, so controls get handles
 * and bindings act as they would on screen. Settings classes are checked by writing them to XML
 * and reading them back into new instances.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using MIROLIX.Data;
using MIROLIX.Helpers;
using MIROLIX.IO;
using MIROLIX.TracerPlus.IO;
using Xunit;

namespace MIROLIX.Tests
{
    /// <summary>
    /// The logger, the form helpers, grid columns and dialogs, data source settings and devices.
    /// </summary>
    public class HelperTests
    {
        /// <summary>
        /// MakeDirEndInSlash gives the folder path a trailing separator before the file name is
        /// joined to it.
        /// </summary>
        private static MIROLIX_EventLogger Logger(string sFolder)
        {
            MIROLIX_EventLogger pLogger = new MIROLIX_EventLogger();
            pLogger.LogFilepath = sFolder.MakeDirEndInSlash();
            pLogger.LogFilename = "test_eventlog.txt";
            return pLogger;
        }

        private static string ReadShared(string sFile)
        {
            // FileShare.ReadWrite lets the file be read while the logger still holds it open for
            // writing.
            using (FileStream pStream = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return new StreamReader(pStream).ReadToEnd();
            }
        }

        [Fact]
        public void LoggerWritesOnlyMessagesAtOrAboveItsLevelToItsFile()
        {
            string sFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            MIROLIX_EventLogger pLogger = Logger(sFolder);
            // Changing the level is itself logged, including the change to Off.
            pLogger.LoggingLevel = eMIROLIX_SSLoggingLevel.Normal;
            // At Normal, a Warning message is written, in the form "- Warning]: text", and a
            // Verbose one is dropped.
            pLogger.logMessage("kept-warning", eMIROLIX_SSLoggingLevel.Warning);
            pLogger.logMessage("dropped-verbose", eMIROLIX_SSLoggingLevel.Verbose);
            // At Off, neither errors nor exceptions are written.
            pLogger.LoggingLevel = eMIROLIX_SSLoggingLevel.Off;
            pLogger.logMessage("dropped-error", eMIROLIX_SSLoggingLevel.Error);
            pLogger.logException(new Exception("dropped-exception"));

            string sLog = ReadShared(pLogger.LogFilenameWithPath);
            Assert.Contains("Logging level changed to: Normal", sLog);
            Assert.Contains("- Warning]: kept-warning", sLog);
            Assert.Contains("Logging level changed to: Off", sLog);
            Assert.DoesNotContain("dropped", sLog);
        }

        [Fact]
        public void LoggerRenamesItsFileOnceItPassesAMegabyte()
        {
            string sFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            MIROLIX_EventLogger pLogger = Logger(sFolder);
            // Each message is 600 KB, so one stays under 1 MB (1048576 bytes) and two pass it.
            string sBig = new string('x', 600 * 1024);
            pLogger.LoggingLevel = eMIROLIX_SSLoggingLevel.Normal;
            pLogger.logMessage(sBig, eMIROLIX_SSLoggingLevel.Normal);
            Assert.Single(Directory.GetFiles(sFolder));
            // The second message takes the file past 1 MB, and the file is renamed to a name of
            // the form test_eventlog_*_.txt.
            pLogger.logMessage(sBig, eMIROLIX_SSLoggingLevel.Normal);
            string sRotated = Assert.Single(Directory.GetFiles(sFolder, "test_eventlog_*_.txt"));
            Assert.True(new FileInfo(sRotated).Length > 1048576);

            // The next message starts a new file under the first name.
            pLogger.logMessage("first-after-rotation", eMIROLIX_SSLoggingLevel.Normal);
            Assert.Contains("first-after-rotation", ReadShared(pLogger.LogFilenameWithPath));
        }

        [Fact]
        public void LoggerLevelIsSavedAndReadBackFromXml()
        {
            MIROLIX_EventLogger pLogger = new MIROLIX_EventLogger();
            pLogger.LoggingLevel = eMIROLIX_SSLoggingLevel.Warning;
            StringWriter pText = new StringWriter();
            pLogger.toXml(new XmlTextWriter(pText));
            XmlDocument pXml = new XmlDocument();
            pXml.LoadXml(pText.ToString());

            MIROLIX_EventLogger pRead = new MIROLIX_EventLogger();
            pRead.fromXml(pXml.DocumentElement);
            Assert.Equal(eMIROLIX_SSLoggingLevel.Warning, pRead.LoggingLevel);
            // A level attribute that is no known level name is read as Info.
            pXml.DocumentElement.SetAttribute("level", "nonsense");
            pRead.fromXml(pXml.DocumentElement);
            Assert.Equal(eMIROLIX_SSLoggingLevel.Info, pRead.LoggingLevel);
        }

        [Fact]
        public void TextBoxTraceListenerAppendsEachLine()
        {
            using (TextBox pTextBox = new TextBox())
            {
                // The listener is checked with a created handle and again with none; both times
                // Write adds text unchanged and WriteLine adds a newline.
                pTextBox.CreateControl();
                TextBoxTraceListener pListener = new TextBoxTraceListener(pTextBox);
                pListener.Write("a");
                pListener.WriteLine("b");
                Assert.Equal("ab" + Environment.NewLine, pTextBox.Text);
            }
            using (TextBox pNoHandle = new TextBox())
            {
                new TextBoxTraceListener(pNoHandle).WriteLine("c");
                Assert.Equal("c" + Environment.NewLine, pNoHandle.Text);
            }
        }

        [Fact]
        public void FormHelperBindsControlsFoundByNameBothWays()
        {
            using (Form pForm = new Form())
            {
                GroupBox pGroup = new GroupBox();
                TextBox pText = new TextBox();
                pText.Name = "txtName";
                ComboBox pCombo = new ComboBox();
                pCombo.Name = "cboType";
                pGroup.Controls.Add(pText);
                pGroup.Controls.Add(pCombo);
                pForm.Controls.Add(pGroup);
                // The form is shown so its controls get handles and the bindings become active.
                pForm.Show();

                MIROLIX_Field pField = new MIROLIX_Field();
                // The control is found by name inside the group box. A name that no control has
                // makes the call return false.
                Assert.True(MIROLIX_FormHelper.bindControlToSimpleObject(pForm, "txtName", "Text", pField, "Name", pForm.BindingContext, true));
                Assert.False(MIROLIX_FormHelper.bindControlToSimpleObject(pForm, "txtMissing", "Text", pField, "Name", pForm.BindingContext, true));
                Binding pBinding = pText.DataBindings[0];
                // Both directions update on each property change, so setting the text changes
                // pField.Name at once.
                Assert.Equal(DataSourceUpdateMode.OnPropertyChanged, pBinding.DataSourceUpdateMode);
                Assert.Equal(ControlUpdateMode.OnPropertyChanged, pBinding.ControlUpdateMode);
                pText.Text = "Price";
                Assert.Equal("Price", pField.Name);

                // The combo box is filled from the enum, one item for each of its 10 values.
                Assert.True(MIROLIX_FormHelper.bindControlToListObjectFromEnums(pForm, "cboType", "SelectedItem", pField, "FieldType", typeof(eMIROLIX_FieldType), pForm.BindingContext, true));
                Assert.Equal(10, pCombo.Items.Count);

                // The dictionary is keyed by display text with spaces, "Update Existing", rather
                // than by the enum member name.
                Assert.Equal(eMIROLIX_SyncUpdateType.UpdateExisting, MIROLIX_FormHelper.getDictionaryForEnum<eMIROLIX_SyncUpdateType>()["Update Existing"]);
                TreeNode pRoot = new TreeNode("root");
                // A second lookup for the same name returns the same result as the first.
                TreeNode pChild = MIROLIX_FormHelper.FindTreeNodeByName("child", pRoot);
                Assert.Same(pChild, MIROLIX_FormHelper.FindTreeNodeByName("child", pRoot));
            }
        }

        [Fact]
        public void GridColumnsShowComboItemsByDisplayMemberAndPaintProgress()
        {
            using (Form pForm = new Form())
            {
                DataTable pTable = new DataTable();
                DataColumn pQty = pTable.Columns.Add("Qty");
                DataGridView pGrid = new DataGridView();
                pGrid.AllowUserToAddRows = false;
                MIROLIX_DataGridComboBoxColumn pCombo = new MIROLIX_DataGridComboBoxColumn();
                // The combo column shows each item's DisplayMember: ColumnName gives "Qty", and
                // MaxLength, which defaults to -1 for a DataColumn, gives "-1".
                pCombo.DisplayMember = "ColumnName";
                pCombo.DataSource = new DataColumn[] { pQty };
                MIROLIX_DataGridComboBoxColumn pByLength = new MIROLIX_DataGridComboBoxColumn();
                pByLength.DisplayMember = "MaxLength";
                pByLength.DataSource = pCombo.DataSource;
                DataGridViewProgressColumn pProgress = new DataGridViewProgressColumn();
                pProgress.Width = 100;
                pGrid.Columns.Add(pCombo);
                pGrid.Columns.Add(pProgress);
                pGrid.Columns.Add(pByLength);
                pGrid.Size = new Size(300, 100);
                pForm.Controls.Add(pGrid);
                pForm.Show();
                // Cell values are the column itself, 100 for the progress cell, and the column
                // again.
                pGrid.Rows.Add(pQty, 100, pQty);

                DataGridViewCell pCell = pGrid.Rows[0].Cells[0];
                Assert.Equal("Qty", pCell.FormattedValue);
                // Parsing the shown text returns the same DataColumn object the cell holds.
                Assert.Same(pQty, pCell.ParseFormattedValue("Qty", pCell.InheritedStyle, null, null));
                pCell = pGrid.Rows[0].Cells[2];
                Assert.Equal("-1", pCell.FormattedValue);
                Assert.Same(pQty, pCell.ParseFormattedValue("-1", pCell.InheritedStyle, null, null));

                Rectangle pBounds = pGrid.GetCellDisplayRectangle(1, 0, false);
                using (Bitmap pImage = new Bitmap(pGrid.Width, pGrid.Height))
                {
                    pGrid.DrawToBitmap(pImage, new Rectangle(0, 0, pGrid.Width, pGrid.Height));
                    // A pixel inside the progress cell near its bottom right should be part of the
                    // bar at 100, which is painted blue rather than red.
                    Color pBar = pImage.GetPixel(pBounds.Right - 4, pBounds.Bottom - 4);
                    Assert.True(pBar.B > pBar.R, "the bar is painted in steel blue: " + pBar);
                }
            }
        }

        [Fact]
        public void FieldMapperDialogShowsAndEditsTheProcessMappings()
        {
            MIROLIX_DataSet pSource = new MIROLIX_DataSet();
            pSource.Options = new MIROLIX_DataSet_Options();
            pSource.addField("A");
            pSource.addField("B");
            MIROLIX_DataSet pDest = new MIROLIX_DataSet();
            pDest.Options = new MIROLIX_DataSet_Options();
            pDest.addField("X");
            MIROLIX_SyncProcess pProcess = new MIROLIX_SyncProcess();
            pProcess.DataSet_Source = pSource;
            pProcess.DataSet_Dest = pDest;
            // Two source fields against one destination field give one default mapping, A-X, and
            // so one grid row.
            pProcess.createDefaultMappings();

            using (MIROLIX_SyncProc_FieldMapper_Viewer pViewer = new MIROLIX_SyncProc_FieldMapper_Viewer())
            {
                pViewer.Controller.SyncProcess = pProcess;
                pViewer.Show();
                DataGridView pGrid = (DataGridView)MIROLIX_FormHelper.getControlByName(pViewer, "gridFieldMapper");
                Assert.Equal(2, pGrid.Columns.Count);
                Assert.Equal(1, pGrid.Rows.Count);
                Assert.Same(pSource.Columns["A"], pGrid.Rows[0].Cells[0].Value);
                Assert.Equal("A", pGrid.Rows[0].Cells[0].FormattedValue);
                Assert.Equal("X", pGrid.Rows[0].Cells[1].FormattedValue);

                // Entering the source cell starts editing at once. Moving to the destination cell
                // leaves the mapping's source field as A.
                pGrid.CurrentCell = pGrid.Rows[0].Cells[0];
                Assert.True(pGrid.IsCurrentCellInEditMode);
                pGrid.CurrentCell = pGrid.Rows[0].Cells[1];
                Assert.Equal(1, pGrid.CurrentCell.ColumnIndex);
                Assert.Same(pSource.Columns["A"], pProcess.FieldMappings[0].SourceField);

                ((Button)MIROLIX_FormHelper.getControlByName(pViewer, "btnAddMapping")).PerformClick();
                Assert.Equal(2, pProcess.FieldMappings.Count);
                Assert.Equal(2, pGrid.Rows.Count);

                // Turning on the advanced column adds a third grid column.
                pViewer.Controller.ShowAdvancedColumn = true;
                Assert.Equal(3, pGrid.Columns.Count);
            }
        }

        [Fact]
        public void DataSetViewerShowsTheRowsAndTheirCount()
        {
            MIROLIX_DataSet pDataSet = new MIROLIX_DataSet();
            pDataSet.Name = "Orders";
            pDataSet.addField("Item");
            pDataSet.Rows.Add("a");
            pDataSet.Rows.Add("b");
            // DataGridVisible is set so the viewer fills its grid with the rows.
            pDataSet.DataGridVisible = true;

            using (MIROLIX_DataSet_Data_Viewer pViewer = new MIROLIX_DataSet_Data_Viewer())
            {
                pViewer.DataSet = pDataSet;
                pViewer.Show();
                DataGridView pGrid = (DataGridView)MIROLIX_FormHelper.getControlByName(pViewer, "gridData");
                Assert.Equal(2, pGrid.Rows.Count);
                Assert.Equal("b", pGrid.Rows[1].Cells[0].Value);
                // The record count label shows 2 after FireDataRefreshComplete.
                pDataSet.FireDataRefreshComplete();
                Assert.Equal("2", MIROLIX_FormHelper.getControlByName(pViewer, "lblDataSetRecordCount").Text);
            }
        }

        [Fact]
        public void DataSourceSettingsKeepThePasswordEncryptedInXml()
        {
            MIROLIX_DataSource pSource = new MIROLIX_DataSource();
            pSource.Username = "sa";
            pSource.Password = "s3cret!";
            pSource.DsnIndex = 2;
            StringWriter pText = new StringWriter();
            using (XmlWriter pWriter = XmlWriter.Create(pText))
            {
                pSource.toXml(pWriter, MIROLIX_DataSource.XML_ELE_DATASOURCE);
            }
            // The password is written in a form that does not contain its text, and reading the
            // XML back gives it in plain text again.
            Assert.DoesNotContain("s3cret", pText.ToString());
            XmlDocument pXml = new XmlDocument();
            pXml.LoadXml(pText.ToString());

            MIROLIX_DataSource pRead = new MIROLIX_DataSource();
            pRead.fromXml(pXml.DocumentElement);
            Assert.Equal("sa", pRead.Username);
            Assert.Equal("s3cret!", pRead.Password);
            Assert.Equal(2, pRead.DsnIndex);
        }

        [Fact]
        public void DsnFilterListReadsItsProviderTypeByNameAndItsDataSets()
        {
            XmlDocument pXml = new XmlDocument();
            pXml.LoadXml("<dsnfilter type=\"ODBC\"><dsn name=\"Main\" usesviews=\"false\"><dataset name=\"Reels\" /><dataset name=\"Orders\" /></dsn></dsnfilter>");
            MIROLIX_DataProviderFilterList pList = new MIROLIX_DataProviderFilterList();
            pList.fromXml(pXml.DocumentElement);
            // The provider type is read by name into a shared instance, so Assert.Same holds, and
            // GetByKey(3) returns the Excel instance.
            Assert.Same(eMIROLIX_DataProviderType.ODBC, pList.ProviderType);
            MIROLIX_DSNFilter pDsn = Assert.Single(pList.DSNFilters);
            Assert.Equal("Main", pDsn.Name);
            Assert.False(pDsn.UsesViews);
            // usesviews is read as false, and UsesStoredProcedures, which has no attribute here,
            // comes back true.
            Assert.True(pDsn.UsesStoredProcedures);
            // Data set names keep the order of their elements.
            Assert.Equal(new string[] { "Reels", "Orders" }, pDsn.DataSetNames.ToArray());

            StringWriter pText = new StringWriter();
            pList.toXml(new XmlTextWriter(pText));
            MIROLIX_DataProviderFilterList pRead = new MIROLIX_DataProviderFilterList();
            pXml.LoadXml(pText.ToString());
            pRead.fromXml(pXml.DocumentElement);
            Assert.Same(eMIROLIX_DataProviderType.ODBC, pRead.ProviderType);
            Assert.False(pRead.DSNFilters[0].UsesViews);
            Assert.Same(eMIROLIX_DataProviderType.Excel, eMIROLIX_DataProviderType.GetByKey(3));
        }

        [Fact]
        public void DeviceStartsStopsAndReportsItsHostAndPort()
        {
            MIROLIX_Device_IP pDevice = new MIROLIX_Device_IP();
            pDevice.EventLogger = new MIROLIX_EventLogger();
            string sChanged = "";
            pDevice.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e) { sChanged += e.PropertyName + ";"; };
            // connect and start both succeed without a host or port set.
            Assert.True(pDevice.connect());
            Assert.True(pDevice.start());
            Assert.True(pDevice.Started);
            Assert.True(pDevice.stop());
            Assert.False(pDevice.Started);
            pDevice.HostName = "10.1.1.1";
            pDevice.Port = 80;
            // start and stop each raise PropertyChanged for Started, and setting HostName and Port
            // raises it once each, in that order.
            Assert.Equal("Started;Started;HostName;Port;", sChanged);
        }
    }
}
