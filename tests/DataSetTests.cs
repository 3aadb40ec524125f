/*
 * Exercises data set merging, filters, alerts and field mappings through a few small builders.
 * DataSet<T> makes a named data set with options and one string field per name, Process joins a
 * source and a destination under process id 4 with mappings paired by position, Merge runs the
 * destination's MIROLIX_Merge over the whole source, and Values flattens a table into text that
 * the assertions compare. Most tests change the destination's update type, mappings or filters
 * between merges, so each assertion depends on the rows the earlier merges left behind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using MIROLIX.Data;
using MIROLIX.IO;
using MIROLIX.Net;
using MIROLIX.TracerPlus.IO;
using Xunit;

namespace MIROLIX.Tests
{
    /// <summary>
    /// Data sets, their merge, filters and alerts, and the sync process that joins them.
    /// </summary>
    public class DataSetTests
    {
        /// <summary>
        /// Counts the alerts that reach a source data set.
        /// </summary>
        private class RecordingDataSet : MIROLIX_DataSet
        {
            /// <summary>
            /// Each alert event that reaches this data set is stored in arrival order, so tests can
            /// count alerts through Alerts.Count.
            /// </summary>
            public List<MIROLIX_DataSet_EventArgs> Alerts = new List<MIROLIX_DataSet_EventArgs>();
            /// <summary>
            /// Counts calls to refreshFieldList; the override does not call the base, so the call
            /// is only counted.
            /// </summary>
            public int FieldListRefreshes;
            public RecordingDataSet() { }
            /// <summary>
            /// Ties the data set to a data source, the case in which a new RawDataSet refreshes the
            /// field list.
            /// </summary>
            public RecordingDataSet(MIROLIX_DataSource pDataSource) : base(pDataSource) { }
            public override void refreshFieldList()
            {
                FieldListRefreshes++;
            }
            /// <summary>
            /// Does not call the base handler, so an alert that arrives here is only recorded.
            /// </summary>
            public override void onAlert(object sender, MIROLIX_DataSet_EventArgs eEventInfo)
            {
                Alerts.Add(eEventInfo);
            }
        }

        /// <summary>
        /// The new() constraint lets the same builder create the recording subclass. Fields are
        /// added in argument order, and createDefaultMappings pairs source and destination columns
        /// by that position.
        /// </summary>
        private static T DataSet<T>(params string[] aColumns) where T : MIROLIX_DataSet, new()
        {
            T pDataSet = new T();
            pDataSet.Name = "DS";
            pDataSet.Options = new MIROLIX_DataSet_Options();
            foreach (string sColumn in aColumns)
            {
                pDataSet.addField(sColumn);
            }
            return pDataSet;
        }

        /// <summary>
        /// Process id 4 is the ProcessId that the sync request filters in the last test carry.
        /// Default mappings are created after both data sets are assigned, pairing columns by
        /// position: two columns against two give mappings 0 and 1.
        /// </summary>
        private static MIROLIX_SyncProcess Process(MIROLIX_DataSet pSource, MIROLIX_DataSet pDest)
        {
            MIROLIX_SyncProcess pProcess = new MIROLIX_SyncProcess();
            pProcess.ProcessID = 4;
            pProcess.DataSet_Source = pSource;
            pProcess.DataSet_Dest = pDest;
            pProcess.createDefaultMappings();
            return pProcess;
        }

        /// <summary>
        /// Start index 0 with count -1 takes every source row, and sbNoSort with no sort column
        /// keeps them in source order.
        /// </summary>
        private static bool Merge(MIROLIX_SyncProcess pProcess)
        {
            return pProcess.DataSet_Dest.MIROLIX_Merge(pProcess.DataSet_Source, pProcess.FieldMappings, 0, -1, eMIROLIX_SortBy.sbNoSort, null, true);
        }

        /// <summary>
        /// Deleted rows are skipped because ADO.NET throws when ItemArray is read on a deleted row.
        /// Each remaining row becomes its values joined by commas plus ";", so two rows give
        /// "c,3;b,2;" and an empty table gives "".
        /// </summary>
        private static string Values(DataTable pTable)
        {
            StringBuilder sValues = new StringBuilder();
            foreach (DataRow pRow in pTable.Rows)
            {
                if (pRow.RowState != DataRowState.Deleted)
                {
                    sValues.Append(string.Join(",", pRow.ItemArray)).Append(";");
                }
            }
            return sValues.ToString();
        }

        [Fact]
        public void MergeAppendsSortedLimitedRowsThroughTheMappings()
        {
            MIROLIX_DataSet pSource = DataSet<MIROLIX_DataSet>("Item", "Qty");
            MIROLIX_DataSet pDest = DataSet<MIROLIX_DataSet>("Name", "Count");
            pSource.Rows.Add("b", "2");
            pSource.Rows.Add("c", "3");
            pSource.Rows.Add("a", "1");
            MIROLIX_SyncProcess pProcess = Process(pSource, pDest);
            // Caps a merge at two rows: sorted descending by Item the source reads c,b,a, so only
            // c and b are appended.
            pDest.MaxRowsToSync = 2;

            Assert.True(pDest.MIROLIX_Merge(pSource, pProcess.FieldMappings, 0, -1, eMIROLIX_SortBy.sbSortDescending, pSource.Columns["Item"], true));
            Assert.Equal("c,3;b,2;", Values(pDest));

            // -1 lifts the cap. Sorted ascending the source reads a,b,c, and start 1 with count 1
            // appends only b.
            pDest.MaxRowsToSync = -1;
            Assert.True(pDest.MIROLIX_Merge(pSource, pProcess.FieldMappings, 1, 1, eMIROLIX_SortBy.sbSortAscending, pSource.Columns["Item"], true));
            Assert.Equal("c,3;b,2;b,2;", Values(pDest));

            // No destination row has Name "none", yet the next merge still appends: in source
            // order b,c,a, start 2 picks a.
            pDest.applyDynamicDataFilter_ForDestination(pDest.Columns["Name"], "none");
            Assert.True(pDest.MIROLIX_Merge(pSource, pProcess.FieldMappings, 2, -1, eMIROLIX_SortBy.sbNoSort, null, true));
            Assert.Equal("c,3;b,2;b,2;a,1;", Values(pDest));
        }

        [Fact]
        public void MergeUpdatesByKeyAndAppendsOnlyWhenAskedTo()
        {
            MIROLIX_DataSet pSource = DataSet<MIROLIX_DataSet>("Key", "Qty");
            MIROLIX_DataSet pDest = DataSet<MIROLIX_DataSet>("Key", "Qty");
            // The primary key on Key is what the update modes below use to find the destination
            // row for each source row.
            pDest.PrimaryKey = new DataColumn[] { pDest.Columns["Key"] };
            pDest.Rows.Add("k1", "5");
            pSource.Rows.Add("k1", "3");
            pSource.Rows.Add("k2", "4");
            MIROLIX_SyncProcess pProcess = Process(pSource, pDest);
            // Mapping 1 pairs Qty with Qty; Sum adds the source value to the destination value.
            pProcess.FieldMappings[1].DestFieldAction = eMIROLIX_DestinationFieldAction.Sum;

            // UpdateExisting changes only rows already present: k1 goes from 5 to 5+3=8, and k2 is
            // not added.
            pDest.SyncUpdateType = eMIROLIX_SyncUpdateType.UpdateExisting;
            Assert.True(Merge(pProcess));
            Assert.Equal("k1,8;", Values(pDest));

            // Now k2 is appended. With Subtract, k1 goes from 8 to 8-3=5 and the new k2 row gets
            // 0-4=-4.
            pDest.SyncUpdateType = eMIROLIX_SyncUpdateType.UpdateExistingAppendIfNotFound;
            pProcess.FieldMappings[1].DestFieldAction = eMIROLIX_DestinationFieldAction.Subtract;
            Assert.True(Merge(pProcess));
            Assert.Equal("k1,5;k2,-4;", Values(pDest));

            List<object> aResults = new List<object>();
            // Collects the Result of every alert the destination raises from here on.
            pDest.AlertEvent += (sender, eEventInfo) => aResults.Add(eEventInfo.Result);
            // The destination filter limits the next update to the row whose Key is k2.
            pDest.applyDynamicDataFilter_ForDestination(pDest.Columns["Key"], "k2");
            pDest.SyncUpdateType = eMIROLIX_SyncUpdateType.UpdateExisting;
            // Key is left unchanged and Qty is overwritten, so k2 becomes 4 while k1, outside the
            // filter, keeps 5.
            pProcess.FieldMappings[0].DestFieldAction = eMIROLIX_DestinationFieldAction.DoNothing;
            pProcess.FieldMappings[1].DestFieldAction = eMIROLIX_DestinationFieldAction.Overwrite;
            Assert.True(Merge(pProcess));
            Assert.Equal("k1,5;k2,4;", Values(pDest));
            pDest.DataFilters_ForDestination.Clear();
            // The filter value contains an apostrophe and matches no key, so this merge changes no
            // row.
            pDest.applyDynamicDataFilter_ForDestination(pDest.Columns["Key"], "it's none");
            Assert.True(Merge(pProcess));
            // The four alert results gathered over the last two merges are compared in order.
            Assert.Equal(new object[] { 1, 1, 0, 0 }, aResults);
        }

        [Fact]
        public void MergeDeletesByKeyAndByDestinationFilter()
        {
            MIROLIX_DataSet pSource = DataSet<MIROLIX_DataSet>("Key", "Qty");
            MIROLIX_DataSet pDest = DataSet<MIROLIX_DataSet>("Key", "Qty");
            pDest.PrimaryKey = new DataColumn[] { pDest.Columns["Key"] };
            pDest.Rows.Add("k1", "1");
            pDest.Rows.Add("k2", "2");
            pDest.Rows.Add("k3", "3");
            pSource.Rows.Add("k1", "");
            pSource.Rows.Add("k9", "");
            MIROLIX_SyncProcess pProcess = Process(pSource, pDest);
            // DeleteExisting removes destination rows whose key is in the source: k1 goes, and k9,
            // which has no destination row, is ignored.
            pDest.SyncUpdateType = eMIROLIX_SyncUpdateType.DeleteExisting;
            Assert.True(Merge(pProcess));
            Assert.Equal("k2,2;k3,3;", Values(pDest));

            // With a destination filter Qty = 3, the merge also deletes k3, whose key is not in
            // the source.
            pDest.applyDynamicDataFilter_ForDestination(pDest.Columns["Qty"], "3");
            Assert.True(Merge(pProcess));
            Assert.Equal("k2,2;", Values(pDest));

            pDest.DataFilters_ForDestination.Clear();
            // A key with an apostrophe checks that the filter value is matched literally; the row
            // k'4 is deleted.
            pDest.Rows.Add("k'4", "4");
            pDest.applyDynamicDataFilter_ForDestination(pDest.Columns["Key"], "k'4");
            Assert.True(Merge(pProcess));
            Assert.Equal("k2,2;", Values(pDest));
            pDest.DataFilters_ForDestination.Clear();
            pDest.Rows.Add("k5", "5");
            // With the destination filters cleared, this merge leaves the table empty, removing k2
            // and k5 as well.
            Assert.True(Merge(pProcess));
            Assert.Equal("", Values(pDest));
        }

        [Fact]
        public void OverwriteModeDeletesTheRowsThatTheFiltersSelect()
        {
            MIROLIX_DataSet pDest = DataSet<MIROLIX_DataSet>("Key", "Qty");
            pDest.Rows.Add("k1", "1");
            pDest.Rows.Add("k2", "2");
            // Accepting the rows first makes the deletes below mark the rows Deleted, so
            // RejectChanges can bring them back.
            pDest.AcceptChanges();
            pDest.applyDynamicDataFilter(pDest.Columns["Qty"], "2", eMIROLIX_ComparisonOperator.Equal, true);
            pDest.applyDynamicDataFilter(pDest.Columns["Key"], "k1", eMIROLIX_ComparisonOperator.Equal, true);

            // With OR, each row meets one of the filters (k2 has Qty 2, k1 has Key k1), so both
            // are deleted.
            Assert.True(pDest.beginUpdateMode(eMIROLIX_SyncUpdateType.Overwrite, eMIROLIX_DataSetFilterType.OR));
            Assert.Equal("", Values(pDest));
            pDest.RejectChanges();
            // With AND, no row meets both filters, so Overwrite deletes nothing.
            Assert.True(pDest.beginUpdateMode(eMIROLIX_SyncUpdateType.Overwrite, eMIROLIX_DataSetFilterType.AND));
            Assert.Equal("k1,1;k2,2;", Values(pDest));

            // k3 was never accepted, so deleting it removes it outright. With no filters,
            // Overwrite deletes every row.
            pDest.Rows.Add("k3", "3");
            pDest.DataFilters.Clear();
            Assert.True(pDest.beginUpdateMode(eMIROLIX_SyncUpdateType.Overwrite, eMIROLIX_DataSetFilterType.AND));
            Assert.Equal("", Values(pDest));
        }

        [Fact]
        public void MergeWritesImageAndSignatureValuesToFilesInTheBinaryFolder()
        {
            // A unique folder under the temp path keeps the written files apart from other runs;
            // it is removed at the end.
            string sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            MIROLIX_DataSet pSource = DataSet<MIROLIX_DataSet>("Photo", "Sign");
            MIROLIX_DataSet pDest = DataSet<MIROLIX_DataSet>("Photo", "Sign");
            pDest.Options.BinaryDataFolder = sFolder;
            // The data type extended property marks the source columns as image and signature,
            // which makes the merge decode the Base64 text instead of copying it.
            pSource.Columns["Photo"].ExtendedProperties.Add(MIROLIX_DataSet.COL_EXTENDEDPROP_DATATYPE, eMIROLIX_ColExtendedProps_TPDataTypes.Image);
            pSource.Columns["Sign"].ExtendedProperties.Add(MIROLIX_DataSet.COL_EXTENDEDPROP_DATATYPE, eMIROLIX_ColExtendedProps_TPDataTypes.Signature);
            pSource.Rows.Add(Convert.ToBase64String(new byte[] { 1, 2, 3 }), Convert.ToBase64String(new byte[] { 9 }));
            Assert.True(Merge(Process(pSource, pDest)));

            // The destination cells hold file names relative to BinaryDataFolder, ending ".jpg"
            // for the image and ".bmp" for the signature, and each file holds the decoded bytes.
            string sPhoto = (string)pDest.Rows[0]["Photo"];
            string sSign = (string)pDest.Rows[0]["Sign"];
            Assert.EndsWith(".jpg", sPhoto);
            Assert.EndsWith(".bmp", sSign);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(sFolder, sPhoto)));
            Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(Path.Combine(sFolder, sSign)));
            Directory.Delete(sFolder, true);
        }

        [Fact]
        public void FailedRowsAreKeptInTheErrorsTableWithTheirMessage()
        {
            MIROLIX_DataSet pDest = DataSet<MIROLIX_DataSet>("Key");
            pDest.Rows.Add("k1");
            pDest.AcceptChanges();
            // After AcceptChanges, Delete marks the row Deleted rather than removing it, so the
            // row can still be handed over.
            pDest.Rows[0].Delete();
            Assert.False(pDest.HasDataErrors);
            // The errors table receives the deleted row's value k1 plus the message as a further
            // column, and HasDataErrors turns true.
            pDest.addRowToDataErrorsTable(pDest.Rows[0], "duplicate key");
            Assert.True(pDest.HasDataErrors);
            Assert.Equal("k1,duplicate key;", Values(pDest.DataErrorsTable));
        }

        [Fact]
        public void FilterExpressionsQuoteAnythingThatIsNotAPlainLiteral()
        {
            MIROLIX_DataSet pDataSet = DataSet<MIROLIX_DataSet>("Name");
            pDataSet.Columns.Add("Price", typeof(int));
            MIROLIX_DataSetFilter pFilter = new MIROLIX_DataSetFilter(pDataSet);
            pFilter.FilterField = pDataSet.Columns["Price"];
            pFilter.ComparisonOperator = eMIROLIX_ComparisonOperator.Greater_Than_Equal;
            pFilter.FilterValue = "10";
            // An integer column with a numeric value gives an unquoted literal inside backtick
            // qualifiers.
            Assert.Equal("`Price` >= 10", pFilter.getFilterExpression());
            // A value that is not a number is quoted even for an integer column, so "1; DROP"
            // stays one string literal.
            pFilter.FilterValue = "1; DROP";
            Assert.Equal("`Price` >= '1; DROP'", pFilter.getFilterExpression());
            pFilter.FilterField = pDataSet.Columns["Name"];
            pFilter.ComparisonOperator = eMIROLIX_ComparisonOperator.LIKE;
            // The apostrophe inside the value is doubled, giving 'it''s'.
            pFilter.FilterValue = "it's";
            Assert.Equal("`Name` LIKE 'it''s'", pFilter.getFilterExpression());
        }

        [Fact]
        public void RowChecksCompareIntegerColumnsAsNumbersAndOthersAsText()
        {
            MIROLIX_DataSet pDataSet = DataSet<MIROLIX_DataSet>("Name");
            pDataSet.Columns.Add("Qty", typeof(int));
            DataRow pRow = pDataSet.Rows.Add("b", 9);
            MIROLIX_DataSetFilter pFilter = new MIROLIX_DataSetFilter(pDataSet);
            pFilter.FilterField = pDataSet.Columns["Qty"];
            pFilter.ComparisonOperator = eMIROLIX_ComparisonOperator.Less_Than;
            pFilter.FilterValue = "10";
            // For an integer column the value is compared as a number: 9 < 10 holds. A value that
            // is not a number, such as "x", fails the check.
            Assert.True(pFilter.checkDataRow(pRow));
            pFilter.FilterValue = "x";
            Assert.False(pFilter.checkDataRow(pRow));

            pFilter.FilterField = pDataSet.Columns["Name"];
            // For a text column the comparison is textual: "b" < "A" fails and "b" > "A" holds. A
            // null row fails every check.
            pFilter.FilterValue = "A";
            Assert.False(pFilter.checkDataRow(pRow));
            pFilter.ComparisonOperator = eMIROLIX_ComparisonOperator.Greater_Than;
            Assert.True(pFilter.checkDataRow(pRow));
            Assert.False(pFilter.checkDataRow(null));
        }

        [Fact]
        public void ApplyDataFiltersKeepsOnlyTheRowsThatMatch()
        {
            MIROLIX_DataSet pDataSet = DataSet<MIROLIX_DataSet>("Name", "Qty");
            pDataSet.Rows.Add("a", "1");
            pDataSet.Rows.Add("b", "2");
            pDataSet.Rows.Add("c", "3");
            pDataSet.applyDynamicDataFilter(pDataSet.Columns["Name"], "a", eMIROLIX_ComparisonOperator.Equal, true);
            pDataSet.applyDynamicDataFilter(pDataSet.Columns["Qty"], "3", eMIROLIX_ComparisonOperator.Equal, true);
            foreach (MIROLIX_DataSetFilter pFilter in pDataSet.DataFilters)
            {
                // Replaces the default backtick qualifiers with square brackets, which the filter
                // expression then uses.
                pFilter.TableFieldOpenQualifier = "[";
                pFilter.TableFieldCloseQualifier = "]";
            }
            // With OR, a row is kept if it meets either filter: a matches Name and c matches Qty,
            // and b is dropped.
            pDataSet.FilterType = eMIROLIX_DataSetFilterType.OR;
            pDataSet.applyDataFilters();
            Assert.Equal("a,1;c,3;", Values(pDataSet));
            // Filter ids are handed out from 1 in the order the filters were added.
            Assert.Equal(new int[] { 1, 2 }, new int[] { pDataSet.DataFilters[0].FilterId, pDataSet.DataFilters[1].FilterId });

            pDataSet.clearDynamicFilters();
            Assert.Empty(pDataSet.DataFilters);
        }

        [Fact]
        public void FilterIsReadBackFromItsXmlByColumnNameOrIndex()
        {
            MIROLIX_DataSet pDataSet = DataSet<MIROLIX_DataSet>("Name", "Qty");
            MIROLIX_DataSetFilter pFilter = new MIROLIX_DataSetFilter(pDataSet);
            pFilter.FilterField = pDataSet.Columns["Qty"];
            // FieldIndex is written with the column name, so a reader can fall back on the index
            // when the name no longer matches.
            pFilter.FieldIndex = 1;
            pFilter.ComparisonOperator = eMIROLIX_ComparisonOperator.Not_Equal;
            pFilter.FilterValue = "0";
            StringWriter pText = new StringWriter();
            using (XmlWriter pWriter = XmlWriter.Create(pText))
            {
                pFilter.toXml(pWriter);
            }
            XmlDocument pXml = new XmlDocument();
            pXml.LoadXml(pText.ToString());

            MIROLIX_DataSetFilter pRead = new MIROLIX_DataSetFilter(pDataSet);
            pRead.fromXml(pXml.DocumentElement);
            Assert.Same(pDataSet.Columns["Qty"], pRead.FilterField);
            Assert.Equal(eMIROLIX_ComparisonOperator.Not_Equal, pRead.ComparisonOperator);
            Assert.Equal("0", pRead.FilterValue);

            // With the name no longer found, the column is found by index 1 instead.
            pXml.DocumentElement.SetAttribute(MIROLIX_DataSetFilter.XML_ATTRIB_FILTERCOLNAME, "Renamed");
            pRead = new MIROLIX_DataSetFilter(pDataSet);
            pRead.fromXml(pXml.DocumentElement);
            Assert.Same(pDataSet.Columns[1], pRead.FilterField);

            // Index 5 is outside the two columns, so no field is set, yet the filter value is
            // still read.
            pXml.DocumentElement.SetAttribute(MIROLIX_DataSetFilter.XML_ATTRIB_FILTERINDEX, "5");
            pRead = new MIROLIX_DataSetFilter(pDataSet);
            pRead.fromXml(pXml.DocumentElement);
            Assert.Null(pRead.FilterField);
            Assert.Equal("0", pRead.FilterValue);
        }

        [Fact]
        public void AlertsPassOnOnlyTheEventsThatMeetTheirCondition()
        {
            RecordingDataSet pSource = DataSet<RecordingDataSet>("Item");
            MIROLIX_DataSet pDest = DataSet<MIROLIX_DataSet>("Item");
            MIROLIX_SyncProcess pProcess = Process(pSource, pDest);
            MIROLIX_Alert pAlert = pProcess.AlertMgr.addAlert(eMIROLIX_AlertType.DataInsert_Dest);
            // Condition is set as text here; in the next test it is an int.
            pAlert.Condition = "1";

            // Each fire delivers one event to the source, plus one for each alert whose Condition
            // equals the second argument: 0 against "1" gives 1 event, 1 against "1" gives 2 more,
            // 3 in all.
            pDest.FireAlert(eMIROLIX_AlertType.DataInsert_Dest, 0, 4);
            Assert.Single(pSource.Alerts);
            pDest.FireAlert(eMIROLIX_AlertType.DataInsert_Dest, 1, 4);
            Assert.Equal(3, pSource.Alerts.Count);

            // "one" does not equal 1, so only the single base event arrives.
            pAlert.Condition = "one";
            pDest.FireAlert(eMIROLIX_AlertType.DataInsert_Dest, 1, 4);
            Assert.Equal(4, pSource.Alerts.Count);

            // With the alert removed, the fire again delivers just the one base event.
            pProcess.AlertMgr.removeAlert(pAlert);
            Assert.Empty(pProcess.AlertMgr.Alerts);
            pDest.FireAlert(eMIROLIX_AlertType.DataInsert_Dest, 1, 4);
            Assert.Equal(5, pSource.Alerts.Count);
        }

        [Fact]
        public void AlertsAreSavedAndReadBackThroughTheProcess()
        {
            MIROLIX_SyncProcess pProcess = Process(DataSet<MIROLIX_DataSet>("Item"), DataSet<MIROLIX_DataSet>("Item"));
            MIROLIX_Alert pAlert = pProcess.AlertMgr.addAlert(eMIROLIX_AlertType.DataDelete_Dest);
            pAlert.AlertName = "Deleted";
            // Condition as an int is read back as 1 after the XML round trip.
            pAlert.Condition = 1;
            pProcess.AlertMgr.addAlert(eMIROLIX_AlertType.DataInsert_Dest);
            StringWriter pText = new StringWriter();
            using (XmlWriter pWriter = XmlWriter.Create(pText))
            {
                pProcess.AlertMgr.toXml(pWriter);
            }
            XmlDocument pXml = new XmlDocument();
            pXml.LoadXml(pText.ToString());

            MIROLIX_SyncProcess pLoaded = Process(DataSet<MIROLIX_DataSet>("Item"), DataSet<MIROLIX_DataSet>("Item"));
            // The XML root written by the alert manager is read back through the process, keeping
            // the alerts in their saved order.
            pLoaded.alertsFromXml(pXml.DocumentElement);
            Assert.Equal(2, pLoaded.AlertMgr.Alerts.Count);
            MIROLIX_Alert pRead = pLoaded.AlertMgr.Alerts[0];
            Assert.Equal(eMIROLIX_AlertType.DataDelete_Dest, pRead.AlertType);
            Assert.Equal("Deleted", pRead.AlertName);
            Assert.Equal(1, pRead.Condition);
            Assert.Equal(eMIROLIX_AlertType.DataInsert_Dest, pLoaded.AlertMgr.Alerts[1].AlertType);
        }

        [Fact]
        public void DataSetOfADataSourceRefreshesItsFieldListWhenItsRawDataChanges()
        {
            RecordingDataSet pDataSet = new RecordingDataSet(new MIROLIX_DataSource());
            pDataSet.AutoRefreshFieldList = true;
            // The count is read first, so only refreshes caused by the new raw data are compared.
            int nRefreshes = pDataSet.FieldListRefreshes;
            pDataSet.RawDataSet = new DataTable();
            Assert.Equal(nRefreshes + 1, pDataSet.FieldListRefreshes);
        }

        [Fact]
        public void MappingsPairColumnsByPositionAndMoveAddAndRemove()
        {
            MIROLIX_SyncProcess pProcess = Process(DataSet<MIROLIX_DataSet>("A", "B", "C"), DataSet<MIROLIX_DataSet>("X", "Y"));
            // Three source columns against two destination columns give two default mappings, A-X
            // and B-Y.
            Assert.Equal(2, pProcess.FieldMappings.Count);
            // The added mapping pairs B with Y, which the checks below read.
            pProcess.addFieldMapping();
            Assert.Equal("B", pProcess.FieldMappings[2].SourceField.ColumnName);
            Assert.Equal("Y", pProcess.FieldMappings[2].DestField.ColumnName);

            // Moving the source field up swaps the sources of mappings 1 and 0 while the
            // destinations stay, AX,BY,BY becoming BX,AY,BY; the return value is the new index 0.
            Assert.Equal(0, pProcess.moveSourceFieldMappingUp(pProcess.FieldMappings[1]));
            Assert.Equal("BX,AY,BY", Pairs(pProcess));
            MIROLIX_SyncFieldMapping pLast = pProcess.FieldMappings[2];
            // Moving the whole mapping up keeps each pair together, BX,AY,BY becoming BX,BY,AY;
            // the return value is the new index 1.
            Assert.Equal(1, pProcess.moveFieldMappingUp(pLast));
            Assert.Equal("BX,BY,AY", Pairs(pProcess));

            // Removing the source of mapping 0 shifts the later sources up onto X and Y, and the
            // last mapping is dropped: BX,BY,AY becomes BX,AY.
            pProcess.removeSourceFieldFromMapping(pProcess.FieldMappings[0]);
            Assert.Equal("BX,AY", Pairs(pProcess));
            pProcess.removeFieldMapping(pProcess.FieldMappings[0]);
            Assert.Equal("AY", Pairs(pProcess));
        }

        /// <summary>
        /// Joins each mapping's source and destination column names, giving text such as "BX,AY".
        /// </summary>
        private static string Pairs(MIROLIX_SyncProcess pProcess)
        {
            List<string> aPairs = new List<string>();
            foreach (MIROLIX_SyncFieldMapping pMap in pProcess.FieldMappings)
            {
                aPairs.Add(pMap.SourceField.ColumnName + pMap.DestField.ColumnName);
            }
            return string.Join(",", aPairs);
        }

        [Fact]
        public void SyncRequestFiltersBecomeDynamicFiltersOnTheSource()
        {
            MIROLIX_DataSet pSource = DataSet<MIROLIX_DataSet>("A", "B");
            MIROLIX_SyncProcess pProcess = Process(pSource, DataSet<MIROLIX_DataSet>("X", "Y"));
            pSource.applyDynamicDataFilter(pSource.Columns["A"], "old", eMIROLIX_ComparisonOperator.Equal, false);
            // Only a filter marked Dynamic can have its value replaced by a filter from a sync
            // request.
            pSource.DataFilters[0].FilterType = eMIROLIX_DataSetFilterStaticDynamic.Dynamic;

            // The request round-trips through createMessage, load and processMessage, so the
            // filters applied below are the ones parsed back from the message bytes.
            TPC_MsgHandler pOwner = new TPC_MsgHandler(new MIROLIX_SocketServer(false), null);
            TPC_Msg_SyncRequest pRequest = new TPC_Msg_SyncRequest(pOwner);
            foreach (int nId in new int[] { 1, 0 })
            {
                MIROLIX_SyncProcessFilter pFilter = new MIROLIX_SyncProcessFilter();
                pFilter.ProcessId = 4;
                pFilter.FilterId = nId;
                // Field index 2 selects the second column, B, so these indexes count from 1.
                pFilter.FieldIndex = 2;
                pFilter.FilterValue = "v" + nId;
                pRequest.SyncFilters.Add(pFilter);
            }
            pRequest.createMessage();
            TPC_Msg_SyncRequest pRead = new TPC_Msg_SyncRequest(pOwner);
            pRead.load(pRequest.RawStreamData.ToArray(), -1);
            pRead.processMessage();

            // Filter id 1 matches the dynamic filter on A and replaces "old" with "v1". Id 0
            // matches none, so a new live filter on B with "v0" is added.
            pProcess.applyDynamicSourceFilters(pRead.SyncFilters);
            Assert.Equal("v1", pSource.DataFilters[0].FilterValue);
            Assert.Same(pSource.Columns["B"], pSource.DataFilters[1].FilterField);
            Assert.Equal("v0", pSource.DataFilters[1].FilterValue);
            Assert.True(pSource.DataFilters[1].LiveFilter);
        }
    }
}
