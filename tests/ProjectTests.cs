/*
 * Tests loading a project from files in a temporary folder, and the field-list edits of a session.
 * The first test writes two session configs, one inside the project's System folder and one at an
 * absolute path. It also writes a project file that lists them out of index order, then opens it.
 * The second test edits a session in memory and, through Names, checks after each step both the
 * field order and that each FieldIndex equals the field's position. It then round-trips one field
 * through XML.
 */
using System;
using System.IO;
using System.Xml;
using MIROLIX.Data;
using MIROLIX.TracerPlus;
using Xunit;

namespace MIROLIX.Tests
{
    /// <summary>
    /// Project files and the field lists of their sessions.
    /// </summary>
    public class ProjectTests
    {
        /// <summary>
        /// Template taking the session index and name. Type 1 on the first field reads back as
        /// DropDown. The last two fields have no index, yet Names finds indexes 0 to 3, so the
        /// missing indexes follow position.
        /// </summary>
        private const string STR_SESSION = "<session index=\"{0}\"><fields><field index=\"0\" name=\"Item\" type=\"1\" />" +
            "<field index=\"1\" name=\"Qty\" /><field name=\"Note\" /><field name=\"Where\" /></fields><general name=\"{1}\" enabled=\"1\" /></session>";

        [Fact]
        public void OpenProjectLoadsItsSessionsAndTheirFields()
        {
            string sRoot = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string sSystem = Path.Combine(sRoot, "Demo", "ProjectFiles", "SystemInfo", "System");
            Directory.CreateDirectory(sSystem);
            File.WriteAllText(Path.Combine(sSystem, "S01_config.tsc"), string.Format(STR_SESSION, 0, "Orders"));
            string sElsewhere = Path.Combine(sRoot, "S02_config.tsc");
            File.WriteAllText(sElsewhere, string.Format(STR_SESSION, 1, "Returns"));
            string sProjectFile = Path.Combine(sRoot, "Demo", "Demo.ptsproj");
            // Index 1 is listed first, yet Sessions[0] is the index-0 Orders session. S01 is given
            // by bare name and is found in the System folder written above.
            File.WriteAllText(sProjectFile, "<project><settings><general /></settings><sessions>" +
                "<session index=\"1\" filename=\"" + sElsewhere + "\" /><session index=\"0\" filename=\"S01_config.tsc\" />" +
                "</sessions></project>");

            MIROLIX_Project pProject = new MIROLIX_Project();
            pProject.openProject(sProjectFile);

            Assert.Equal("Demo", pProject.Name);
            Assert.Equal(2, pProject.Sessions.Count);
            MIROLIX_Session pOrders = pProject.getSessionByName("Orders");
            Assert.Same(pProject.Sessions[0], pOrders);
            Assert.True(pOrders.Enabled);
            Assert.Equal(eMIROLIX_FieldType.DropDown, pOrders.getFieldByName("Item").FieldType);
            Assert.Equal("Qty", pOrders.getFieldByFieldIndex(1).Name);
            Assert.Equal("Item,Qty,Note,Where", Names(pOrders));
            Assert.Equal("Returns", pProject.Sessions[1].Name);
            Directory.Delete(sRoot, true);
        }

        [Fact]
        public void SessionFieldListKeepsItsOrderAndIndexes()
        {
            MIROLIX_Session pSession = new MIROLIX_Session();
            pSession.createDefaultFieldList(3);
            Assert.Equal("Field1,Field2,Field3", Names(pSession));
            // Adding a field whose index 1 already exists returns the existing field and adds no
            // second one.
            Assert.Same(pSession.Fields[1], pSession.addField(new MIROLIX_Field(1)));

            MIROLIX_Field pNew = new MIROLIX_Field();
            pNew.Name = "New";
            // Inserting before Field2 shifts every later field up one index, so Field3 moves from
            // index 2 to 3.
            pSession.insertField(pSession.Fields[1], pNew);
            Assert.Equal("Field1,New,Field2,Field3", Names(pSession));
            Assert.Equal(3, pSession.getFieldByName("Field3").FieldIndex);

            pSession.moveFieldUp(pSession.Fields[2]);
            Assert.Equal("Field1,Field2,New,Field3", Names(pSession));
            pSession.moveFieldDown(pSession.Fields[0]);
            Assert.Equal("Field2,Field1,New,Field3", Names(pSession));

            // Removing at index 1 drops Field1 and renumbers the rest, so New becomes index 1.
            // addField(-1) then appends a field with the next index, 3.
            pSession.removeField(1);
            Assert.Equal("Field2,New,Field3", Names(pSession));
            Assert.Same(pNew, pSession.getFieldByFieldIndex(1));
            Assert.Equal(3, pSession.addField(-1).FieldIndex);

            pNew.FieldType = eMIROLIX_FieldType.DropDown;
            StringWriter pText = new StringWriter();
            using (XmlWriter pWriter = XmlWriter.Create(pText))
            {
                pNew.toXml(pWriter);
            }
            XmlDocument pXml = new XmlDocument();
            pXml.LoadXml(pText.ToString());
            MIROLIX_Field pRead = new MIROLIX_Field();
            pRead.readXML(pXml.DocumentElement);
            Assert.Equal("New", pRead.Name);
            Assert.Equal(eMIROLIX_FieldType.DropDown, pRead.FieldType);
        }

        private static string Names(MIROLIX_Session pSession)
        {
            string[] aNames = new string[pSession.Fields.Count];
            for (int i = 0; i < aNames.Length; i++)
            {
                Assert.Equal(i, pSession.Fields[i].FieldIndex);
                aNames[i] = pSession.Fields[i].Name;
            }
            return string.Join(",", aNames);
        }
    }
}
