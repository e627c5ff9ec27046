/*
 * Runs the COMcheck export end to end against a small project database and sample COMcheck files,
 * then reads the written file back. The constructor writes the database through Add, AddType and
 * Place. Sample copies a sample file into the test's folder. Export passes both paths to the
 * export as LISP string arguments while a DialogDriver collects the message boxes. All, Val and
 * Fixtures then pick the results out by local element name. Tests that add rows open and close the
 * database themselves before exporting, and Dispose deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using DorleRa.Elec.Lighting;
using DorleRa.Tests.Helpers;
using DorleRa.Utilities.Lisp;
using DorleRa.Utilities.Xml;
using Xunit;

namespace DorleRa.Tests.COMcheck
{
    /// <summary>
    /// Classes in the same xUnit collection never run in parallel, so two tests never collect
    /// message boxes at the same time.
    /// </summary>
    [Collection("Dialogs")]
    public class COMcheckExportTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own GUID-named folder,
        /// database and sample copies.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dorlera-cc-" + Guid.NewGuid().ToString("N"));
        private readonly string _dbPath;

        /// <summary>
        /// Builds the project: room type "Office"; rooms "Open Office 101" (2 A, 1 B) and "Storage
        /// 102" (1 B); exterior group "Canopy" (2 A, in no room). A is LED at 40 W; B is a
        /// fluorescent strip whose watts come from KVA1.
        /// </summary>
        public COMcheckExportTests()
        {
            _dbPath = ProjectDb.Create(_folder);
            var db = new Jet64Lib.DBConnection();
            db.Open(_dbPath, false, false);
            Add(db, "tblRoomS", "sName", "Office");
            Add(db, "tblRoomL", "ixRoomS", 1, "sNumber", "Open Office 101", "dArea", 400.5, "dCeilingHeight", 9.0);
            Add(db, "tblRoomL", "ixRoomS", 1, "sNumber", "Storage 102", "dArea", 120.0);
            // Records are numbered in insertion order, so A is ixLtgS 1 and B is 2, and the two
            // rooms are ixRoomL 1 and 2; Place and the tests refer to them by these numbers.
            AddType(db, "A", "2x4 LED troffer", "LED", 1, null, 40.0, 0);
            // B has no dEnergyWatts; its KVA1 of 0.0625 comes out in the export as 62.5 W.
            AddType(db, "B", "Strip", "LONG_FLUOR", 2, "ELECTRONIC T8", null, 0.0625);
            Add(db, "tblLtgGroup", "sName", "Canopy", "iNumber", 1, "dArea", 500.0);
            // Six fixtures: A, A and B in room 1, B in room 2, then A and A in group 1 with room
            // 0. The export lists them as Ax2;Bx1 for Open Office 101, Bx1 for Storage 102 and Ax2
            // for Canopy.
            Place(db, 1, 1, 0, 0, 1, 1, 0, 0, 2, 1, 0, 0, 2, 2, 0, 0, 1, 0, 1, 0, 1, 0, 1, 0);
            db.Close();
        }

        public void Dispose()
        {
            // The recursive delete removes the database and every sample copy the test made.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Appends a record of field name/value pairs, as the plug-in's record classes write them.
        /// </summary>
        private static void Add(Jet64Lib.DBConnection db, string table, params object[] fields)
        {
            // A ref argument must be a variable of exactly the parameter's type, so the params
            // array is held in an object variable first.
            object data = fields;
            object record;
            // The index name is the table name with its tbl prefix turned into ix, e.g. tblRoomL
            // gives ixRoomL. Assert.True fails the test at once if the table can't be opened or
            // the record can't be added.
            Assert.True(db.Table(table, "ix" + table.Substring(3)));
            Assert.True(db.Append(ref data, false, out record));
        }

        private static void AddType(Jet64Lib.DBConnection db, string key, string desc, string type, double lamps,
                                    string ballast, double? watts, double kva, bool exempt = false)
        {
            // A null watts value is passed through so dEnergyWatts stays null, while a null
            // ballast is written as an empty string.
            Add(db, "tblLtgS", "LF_KEY", key, "sDescription", desc, "sFixtureType", type, "NO_LAMP1", lamps,
                "BALLAST1", ballast ?? "", "dEnergyWatts", watts, "KVA1", kva, "bExempt", exempt);
        }

        /// <summary>
        /// Places fixtures, four values each: ixLtgS, ixRoomL, ixLtgGroup, iExempt.
        /// </summary>
        private static void Place(Jet64Lib.DBConnection db, params int[] values)
        {
            // Each step of four writes one tblLtgL row; a room or group of 0 means the fixture has
            // none.
            for (int ix = 0; ix < values.Length; ix += 4)
            {
                Add(db, "tblLtgL", "ixLtgS", values[ix], "ixRoomL", values[ix + 1], "ixLtgGroup", values[ix + 2], "iExempt", values[ix + 3]);
            }
        }

        private string Sample(string name, string bldgUseType = null)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder until it reaches the folder holding the
            // solution file, where the samples folder lives.
            while (!File.Exists(Path.Combine(dir, "DorleRa.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            string path = Path.Combine(_folder, name);
            // The export writes into this copy, so the checked-in sample stays unchanged.
            File.Copy(Path.Combine(dir, "samples", name), path);
            if (bldgUseType != null)
            {
                // The sample holds the text ACTIVITY as an element's whole value. Replacing it
                // switches the project to another building use type, e.g. WHOLE_BLDG.
                File.WriteAllText(path, File.ReadAllText(path).Replace(">ACTIVITY<", ">" + bldgUseType + "<"));
            }
            return path;
        }

        private static List<string> Export(string dbPath, string filePath)
        {
            // The export takes its arguments as a LISP result buffer: the database path first,
            // then the COMcheck file.
            var rb = new ResultBuffer(new TypedValue((int)AdsCode.RTSTR, dbPath), new TypedValue((int)AdsCode.RTSTR, filePath));
            using (var dialogs = new DialogDriver())
            {
                Elec.Lighting.COMcheck.UpdateWeb(rb);
                // A message box's text is its caption, then its message: this keeps the message's
                // first line.
                return dialogs.Texts.Select(text => text.Split('\n')[1]).ToList();
            }
        }

        /// <summary>
        /// Matches by local name only, so elements are found whatever namespace the file uses.
        /// </summary>
        private static IEnumerable<XElement> All(XDocument doc, string name) => doc.Descendants().Where(e => e.Name.LocalName == name);

        /// <summary>
        /// Returns the first direct child with that local name; First throws if there is none,
        /// which fails the test.
        /// </summary>
        private static string Val(XElement element, string name) => element.Elements().First(e => e.Name.LocalName == name).Value;

        /// <summary>
        /// Lists a use's fixtures as mark x quantity @ watts, e.g. "Ax2@40;Bx1@62.5" (a CXL file
        /// holds the mark in typeOfFixture, an XML file in description).
        /// </summary>
        private static string Fixtures(XElement use) =>
            string.Join(";", All(new XDocument(use), "fixture").Select(f =>
                (f.Elements().Any(e => e.Name.LocalName == "typeOfFixture") ? Val(f, "typeOfFixture") : Val(f, "description"))
                + "x" + Val(f, "quantity") + "@" + Val(f, "fixtureWattage")));

        [Fact]
        public void ExportToXml_WritesActivityAndExteriorUses()
        {
            string xml = Sample("project.xml");
            XDocument input = XDocument.Load(xml);
            // With the zone type element removed, the export has to create it again, in its
            // parent's namespace as asserted below.
            All(input, "exteriorLightingZoneType").Single().Remove();
            input.Save(xml);
            // A user's culture with a decimal comma still gets decimal points in the file.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German formatting would write 400,5; the asserts below expect 400.50.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(new[] { "COMcheck export complete." }, Export(_dbPath, xml));
                // The second export runs over the file the first one wrote and must give the same
                // result, e.g. still a single exteriorUse.
                Assert.Equal(new[] { "COMcheck export complete." }, Export(_dbPath, xml));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            var doc = XDocument.Load(xml);
            var uses = All(doc, "activityUse").ToList();
            Assert.Equal(new[] { "Open Office 101", "Storage 102" }, uses.Select(u => Val(u, "areaDescription")));
            Assert.Equal(new[] { "ACTIVITY_COMMON_OFFICE_OPEN", "ACTIVITY_COMMON_STORAGE" }, uses.Select(u => Val(u, "activityType")));
            // A dArea of 400.5 is written with two decimals.
            Assert.Equal("400.50", Val(uses[0], "floorArea"));
            Assert.Equal("1", Val(uses[0], "bldgUseKey"));
            Assert.Equal("Ax2@40;Bx1@62.5", Fixtures(uses[0]));
            Assert.Equal("Bx1@62.5", Fixtures(uses[1]));
            var exterior = All(doc, "exteriorUse").Single();
            Assert.Equal("Canopy", Val(exterior, "areaDescription"));
            // useQuantity comes from the group's dArea of 500.
            Assert.Equal("500", Val(exterior, "useQuantity"));
            Assert.Equal("Ax2@40", Fixtures(exterior));
            var zone = All(doc, "exteriorLightingZoneType").Single();
            Assert.Equal(zone.Parent.Name.Namespace, zone.Name.Namespace);
            Assert.Equal("EXT_ZONE_OTHER", zone.Value);
        }

        [Fact]
        public void ExportToCxl_WritesKeysPositionsAndTypes()
        {
            // A type whose fixture type name is not set is written with an empty fixtureType.
            var db = new Jet64Lib.DBConnection();
            db.Open(_dbPath, false, false);
            // As the third type this is ixLtgS 3, placed once in room 2 by the next line.
            AddType(db, "D", "Downlight", "", 1, null, 15.0, 0);
            Place(db, 3, 2, 0, 0);
            db.Close();
            string cxl = Sample("project.cxl");
            Assert.Equal(new[] { "COMcheck export complete." }, Export(_dbPath, cxl));
            Assert.Equal(new[] { "COMcheck export complete." }, Export(_dbPath, cxl));

            var doc = XDocument.Load(cxl);
            var uses = All(doc, "activityUse").ToList();
            // Keys count from 1 and listPosition from 0, one of each per room in record order.
            Assert.Equal(new[] { "1", "2" }, uses.Select(u => Val(u, "key")));
            Assert.Equal(new[] { "0", "1" }, uses.Select(u => Val(u, "listPosition")));
            Assert.Equal("Ax2@40;Bx1@62.5", Fixtures(uses[0]));
            var strip = All(new XDocument(uses[0]), "fixture").Last();
            Assert.Equal("Strip", Val(strip, "description"));
            // The type's LONG_FLUOR is written as Linear Fluorescent, and the space in ELECTRONIC
            // T8 becomes an underscore.
            Assert.Equal("Linear Fluorescent", Val(strip, "fixtureType"));
            Assert.Equal("ELECTRONIC_T8", Val(strip, "ballast"));
            Assert.Equal("2", Val(strip, "numberOfLamps"));
            Assert.Equal("Bx1@62.5;Dx1@15", Fixtures(uses[1]));
            // The type with no fixture type name is the last fixture of Storage 102.
            Assert.Equal("", Val(All(new XDocument(uses[1]), "fixture").Last(), "fixtureType"));
            var exterior = All(doc, "exteriorUse").Single();
            Assert.Equal("Canopy", Val(exterior, "areaDescription"));
            Assert.Equal("Ax2@40", Fixtures(exterior));
            Assert.Equal("3", All(doc, "exteriorLightingZone").Single().Value);
        }

        [Fact]
        public void XmlHelper_FindsByNameThroughXPath_AndSkipsParentsWithoutTheChild()
        {
            var helper = new XmlHelper(Sample("project.xml"));
            Assert.Equal("Office building", Val(helper.GetElementByNameAndXPath("wholeBldgUse"), "areaDescription"));
            Assert.Equal("1", Val(helper.GetParentByChildValue("wholeBldgUse", "floorArea", "1000"), "key"));
            // No wholeBldgUse in the sample has a ceilingHeight child with this value, so the
            // lookup gives null instead of throwing.
            Assert.Null(helper.GetParentByChildValue("wholeBldgUse", "ceilingHeight", "9"));
        }

        [Fact]
        public void Errors_AreShown_AndNothingIsWritten()
        {
            string xml = Sample("project.xml");
            string before = File.ReadAllText(xml);
            string missingDb = Path.Combine(_folder, "missing.db");
            // Each bad input gives exactly one message box and no export.
            Assert.Equal(new[] { "Database file not found '" + missingDb + "'" }, Export(missingDb, xml));
            string missingXml = Path.Combine(_folder, "missing.xml");
            Assert.Equal(new[] { "XML file not found '" + missingXml + "'" }, Export(_dbPath, missingXml));
            // A missing target file is reported, not created.
            Assert.False(File.Exists(missingXml));
            string txt = Path.ChangeExtension(xml, ".txt");
            File.Copy(xml, txt);
            Assert.Equal(new[] { "Unknown file type '.txt'" }, Export(_dbPath, txt));
            Assert.Equal(before, File.ReadAllText(txt));
            Assert.Equal(before, File.ReadAllText(xml));

            string noAreas = Path.Combine(_folder, "noareas.xml");
            // Renaming every wholeBldgUse to other leaves the file with no building areas.
            File.WriteAllText(noAreas, XDocument.Load(xml).ToString().Replace("<wholeBldgUse>", "<other>").Replace("</wholeBldgUse>", "</other>"));
            before = File.ReadAllText(noAreas);
            Assert.StartsWith("No building areas were found", Export(_dbPath, noAreas).Single());
            Assert.Equal(before, File.ReadAllText(noAreas));
        }

        [Fact]
        public void ExemptFixturesAndTypes_AreLeftOut()
        {
            var db = new Jet64Lib.DBConnection();
            db.Open(_dbPath, false, false);
            // C is exempt as a type; as the third type it is ixLtgS 3.
            AddType(db, "C", "Exit sign", "LED", 1, null, 5.0, 0, exempt: true);
            // C goes in room 1, A in room 2 marked EXEMPT, and A in group 1 marked EXEMPT; none of
            // these may change the lists below.
            Place(db, 3, 1, 0, 0, 1, 2, 0, (int)OvrLtgReasonCode.EXEMPT, 1, 0, 1, (int)OvrLtgReasonCode.EXEMPT);
            db.Close();
            string xml = Sample("project.xml");
            Assert.Equal(new[] { "COMcheck export complete." }, Export(_dbPath, xml));

            var doc = XDocument.Load(xml);
            // These are the same lists as in the plain export, so both exempt types and exempt
            // placements are dropped.
            Assert.Equal(new[] { "Ax2@40;Bx1@62.5", "Bx1@62.5" }, All(doc, "activityUse").Select(Fixtures));
            Assert.Equal("Ax2@40", Fixtures(All(doc, "exteriorUse").Single()));
        }

        [Fact]
        public void WholeBuildingProject_WritesWholeBldgUses()
        {
            string xml = Sample("project.xml", "WHOLE_BLDG");
            Assert.Equal(new[] { "COMcheck export complete." }, Export(_dbPath, xml));

            var doc = XDocument.Load(xml);
            Assert.Empty(All(doc, "activityUse"));
            var uses = All(doc, "wholeBldgUse").ToList();
            // The sample's own Office building use comes first, then a No Room Specified use with
            // key 0, then one use per room keyed by its ixRoomL.
            Assert.Equal(new[] { "Office building", "No Room Specified", "Open Office 101", "Storage 102" },
                         uses.Select(u => Val(u, "areaDescription")));
            Assert.Equal(new[] { "1", "0", "1", "2" }, uses.Select(u => Val(u, "key")));
            // The No Room Specified use gets no fixtures, even though the Canopy fixtures have no
            // room.
            Assert.Equal("", Fixtures(uses[1]));
            Assert.Equal("Ax2@40;Bx1@62.5", Fixtures(uses[2]));
        }
    }
}
