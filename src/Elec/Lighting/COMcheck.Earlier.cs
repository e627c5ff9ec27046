/*
 * Writes lighting data from an electrical database into an energy-code compliance file, which is
 * either a .cxl or an .xml file. UpdateWeb receives the database path and the file path as
 * arguments from an AutoCAD LISP call. It builds an instance, which opens the database and loads
 * the file, then runs Export and reports the outcome in a message box. Export reads building
 * information from the file, then loads fixture schedules, fixtures, lighting groups and rooms
 * from the database in that order. It builds or updates one interior use element per room and one
 * exterior use element per lighting group, and saves only when something changed. ErrorMessage
 * holds the latest error, StepDescription names the step in progress, and the instance owns the
 * database connection until Dispose closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Dynamic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Jet64Lib;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using DorleRa.DB.Electrical;
using DorleRa.Utilities;
using DorleRa.Utilities.Error;
using DorleRa.Utilities.Attributes;
using DorleRa.Utilities.Lisp;
using DorleRa.Utilities.Xml;
using System.Reflection;
using System.Xml.Linq;
#pragma warning disable CS1591

namespace DorleRa.Elec.Lighting
{
    /// <summary>
    /// UpdateWeb creates one instance for each pair of paths and disposes it afterward. The file
    /// helper, the database lists and the list position counter all live on that one instance.
    /// </summary>
    internal class COMcheck : IDisposable
    {
        #region Constants

        private const string XmlNs     = "http://energycode.pnl.gov/ns/ComCheckBuildingSchema";
        private const string XmlNsXs   = "http://www.w3.org/2001/XMLSchema-instance";
        /// <summary>
        /// Name given to the pseudo room entries with index 0 that LoadRoomsFromDb adds, so that
        /// fixtures not placed in any room still belong to a room entry.
        /// </summary>
        private const string NoRoomSpecifiedStr = "No Room Specified";

        #endregion

        #region Fields

        /// <summary>
        /// Set by the first Dispose call so that CloseDatabase runs only once.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Chosen from the file extension in the constructor. It decides which Export path runs and
        /// which element layout every Create method writes.
        /// </summary>
        private bool _isCxlFile;
        /// <summary>
        /// Empty means no error. HasError tests this field, and SetError replaces its value, so a
        /// later error overwrites an earlier one.
        /// </summary>
        private string _errorMessage;

        #endregion

        #region Nested Types

        #endregion

        #region Constructors

        /// <summary>
        /// Never throws for bad input. Each failed check, and any exception, is recorded through
        /// SetError, and the constructor returns early. That leaves the paths and XmlFileHelper
        /// unset, so callers must test HasError and IsXmlLoaded before exporting. The database is
        /// opened last, only after both files exist and the extension is accepted.
        /// </summary>
        public COMcheck(string dbFilePath, string xmlFilePath)
        {
            _isCxlFile = false;
            _errorMessage = string.Empty;

            try
            {
                // Recorded first so that a later report can name the step, even when a failure
                // happens while the file is still loading.
                StepDescription = "loading file '" + xmlFilePath + "'";

                // Verify database path.
                if (!File.Exists(dbFilePath))
                {
                    SetError(string.Format("Database file not found '{0}'", dbFilePath));
                    return;
                }

                // Verify xml path.
                if (!File.Exists(xmlFilePath))
                {
                    SetError(string.Format("XML file not found '{0}'", xmlFilePath));
                    return;
                }

                // Verify file type.
                string ext = Path.GetExtension(xmlFilePath).ToLower();
                // ToLower above makes the extension check ignore case, so a name ending in .CXL is
                // accepted as a CXL file.
                if (ext != ".cxl" && ext != ".xml")
                {
                    SetError(string.Format("Unknown file type '{0}'", ext));
                    return;
                }

                // Set whether or not this is a CXL (COMcheckExpress) file.
                _isCxlFile = ext == ".cxl";

                // Set members.
                DatabaseFilePath = dbFilePath;
                XmlFilePath = xmlFilePath;
                // If the helper does not load the file, IsXmlLoaded stays false, and UpdateWeb
                // reports that with its own message.
                XmlFileHelper = new XmlHelper(XmlFilePath);

                // Open the database.
                OpenDatabase();
            }
            catch (Exception e)
            {
                // Catches exceptions from the file checks, from XmlHelper and from OpenDatabase.
                // The message replaces any earlier error.
                SetError(string.Format("Error loading file or database:\n{0}", e.Message));
            }
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// Dispose(false) still closes the database, since the disposing flag is not consulted.
        /// </summary>
        ~COMcheck()
        {
            // We are in the process of finalizing so don't set _disposed to true.
            Dispose(false);
        }

        #endregion

        #region Properties

        /// <summary>
        /// True only when the connection reports OK and the file helper has loaded. Export itself
        /// does not check this property.
        /// </summary>
        public bool IsReady
        {
            get { return IsDbReady && IsXmlLoaded; }
        }
        public bool IsCxlFile
        {
            get { return _isCxlFile; }
        }

        public string DatabaseFilePath { get; set; }
        public string XmlFilePath { get; set; }
        public XmlHelper XmlFileHelper { get; set; }

        /// <summary>
        /// Filled by LoadFixturesFromDb. Each group yields at most one exterior use element.
        /// </summary>
        public List<LtgGroupModel> LightingGroupListDb { get; set; }
        /// <summary>
        /// Holds the pseudo schedule entry with index 0, but only when the schedule table has at
        /// least one row.
        /// </summary>
        public List<RoomSModel> RoomScheduleListDb { get; set; }
        public List<RoomLModel> RoomListDb { get; set; }
        public List<RoomLModel> RoomListXml { get; set; }

        /// <summary>
        /// Holds one row per placed fixture, carrying its schedule, room and lighting group
        /// indexes. The Create methods count these rows to get fixture quantities.
        /// </summary>
        private List<LtgLModel> FixtureListDb { get; set; }
        /// <summary>
        /// Schedule entries that the Create methods look up by schedule index when building
        /// fixtures.
        /// </summary>
        private List<LtgSModel> FixtureScheduleListDb { get; set; }

        public bool IsDbReady
        {
            // A connection that exists but whose status is not OK counts as not ready. The table
            // loaders then skip it and leave their lists empty.
            get { return DbElec != null && DbElec.StatusIsOk(); }
        }
        public bool IsXmlLoaded
        {
            get { return XmlFileHelper != null && XmlFileHelper.IsLoaded; }
        }

        public string ProjectType { get; set; }
        public string BldgUseType { get; set; }
        public bool IsAlteration
        {
            // Compared exactly against the text read from the projectType element. Only this exact
            // match adds the alteration fields to CXL interior lighting spaces.
            get { return ProjectType == "ALTERATION"; }
        }

        /// <summary>
        /// Created on demand by OpenDatabase and set back to null by CloseDatabase.
        /// </summary>
        private DBConnection DbElec { get; set; }

        /// <summary>
        /// Next list position handed out by GenerateRoomPosition. It is shared by new activity,
        /// whole building and exterior use elements during one export.
        /// </summary>
        private int RoomPosition { get; set; }

        /// <summary>
        /// Set before each phase so that a failure message can say where the export stopped. Some
        /// values begin with a space, and that space is shown as is in messages.
        /// </summary>
        private string StepDescription { get; set; }

        /// <summary>
        /// Maps each wholeBldgUse key to its areaDescription. LoadBuildingInfoFromXml fills it, and
        /// its first key becomes bldgUseKey of new activityUse elements in XML files.
        /// </summary>
        public Dictionary<string, string> WholeBldgUses { get; set; }
        /// <summary>
        /// Text of the existing exteriorLightingZoneType element, or null when the file has none.
        /// SetExteriorLightingZoneType branches on this value.
        /// </summary>
        public string ExteriorLightingZoneTypeValue { get; set; }

        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        public bool HasError
        {
            get { return !string.IsNullOrEmpty(_errorMessage); }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns true at once when the connection is already open and OK. Returns false without a
        /// message when the file is gone, and false with a message box when Open returns empty text
        /// or the repair marker. The constructor ignores the result, so a failed open only shows up
        /// as IsDbReady being false.
        /// </summary>
        private bool OpenDatabase()
        {
            StepDescription = " opening database '" + DatabaseFilePath + "'";
            if (DbElec == null)
            {
                DbElec = new DBConnection();
            }
            // An open connection with OK status is reused, so a repeated call does not reopen the
            // file.
            if (DbElec.IsOpen() && DbElec.StatusIsOk())
            {
                return true;
            }
            if (File.Exists(DatabaseFilePath) == false)
            {
                return false;
            }

            string csOpenPass = DbElec.Open(DatabaseFilePath, false, false);
            if (String.IsNullOrEmpty(csOpenPass) || csOpenPass == "*REPAIR*")
            {
                MessageBox.Show("Database could not be read.", "DorleRa Electrical");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Repeat calls do nothing: a null connection returns at once, and the field is cleared
        /// after closing.
        /// </summary>
        private void CloseDatabase()
        {
            if (DbElec == null)
            {
                return;
            }
            if (DbElec.IsOpen())
            {
                DbElec.Close();
            }
            DbElec = null;
        }

        /// <summary>
        /// Entry point for a LISP call. It expects two string arguments, the database path first
        /// and then the file path. Every outcome is shown in a message box. True is returned only
        /// after a successful export, and all other paths, exceptions included, reach the final
        /// false. Failure text is chosen in this order: ErrorMessage if set, then StepDescription,
        /// then a generic message.
        /// </summary>
        public static bool UpdateWeb(ResultBuffer rbArgs)
        {
            COMcheck comCheck = null;

            try
            {
                var rbIter = new ResultBufferIterator(rbArgs);

                string databaseFilePath, xmlFilePath;
                // Both GetNext calls must succeed. A missing argument or one that is not a string
                // reaches the branch that reports it cannot read the paths.
                if (rbIter.GetNext<string>(out databaseFilePath) && rbIter.GetNext<string>(out xmlFilePath))
                {
                    comCheck = new COMcheck(databaseFilePath, xmlFilePath);

                    // HasError includes constructor failures such as a missing database file or an
                    // unknown extension, so Export is never reached for them. A database that
                    // failed to open is not tested here.
                    if (comCheck.IsXmlLoaded && !comCheck.HasError)
                    {
                        if (comCheck.Export())
                        {
                            comCheck.Dispose();
                            MessageBox.Show("COMcheck export complete.", "DorleRa Electrical");
                            return true;
                        }
                        else
                        {
                            // Export returns false both on errors and when nothing changed. A
                            // false result without an error falls through to the StepDescription
                            // message, which then names the last step reached.
                            if (comCheck.HasError)
                            {
                                MessageBox.Show(comCheck.ErrorMessage, "DorleRa Electrical");
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(comCheck.StepDescription))
                                {
                                    MessageBox.Show("COMcheck export failed while " + comCheck.StepDescription + ".", "DorleRa Electrical");
                                }
                                else
                                {
                                    MessageBox.Show("COMcheck export failed.", "DorleRa Electrical");
                                }
                            }
                        }
                    }
                    else
                    {
                        if (comCheck.HasError)
                        {
                            MessageBox.Show(comCheck.ErrorMessage, "DorleRa Electrical");
                        }
                        else if (!comCheck.IsXmlLoaded)
                        {
                            MessageBox.Show("COMcheck export failed. Unable to read COMcheck file.", "DorleRa Electrical");
                        }
                        else
                        {
                            MessageBox.Show(comCheck.ErrorMessage, "DorleRa Electrical");
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Unable to read paths.", "DorleRa Electrical");
                }
            }
            catch (System.Exception)
            {
                // Exceptions thrown during Export end here, for example a repeated wholeBldgUse
                // key. The extra detail prefers ErrorMessage over StepDescription.
                string errorMessage = "An error occurred. Unable to export to COMcheck.";
                if (comCheck != null && comCheck.HasError)
                {
                    errorMessage += ("\n\n" + comCheck.ErrorMessage);
                }
                else if (comCheck != null && !string.IsNullOrEmpty(comCheck.StepDescription))
                {
                    errorMessage += ("\n\n" + comCheck.StepDescription);
                }
                MessageBox.Show(errorMessage, "DorleRa Electrical");
            }
            finally
            {
                // Closes the database on every outcome; a successful export has closed it already.
                comCheck?.Dispose();
            }

            return false;
        }

        /// <summary>
        /// Closes the database through Dispose(true) and stops the finalizer from running later.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // Prevent finalizer from running.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both the explicit path and the finalizer path close the database. The flag turns any
        /// second call into a no-op, which UpdateWeb relies on when it disposes after a successful
        /// export and again in finally.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Prevent multiple calls to Dispose.
            if (!_disposed)
            {
                CloseDatabase();

                // Set so that we know Dispose has already been called.
                _disposed = true;
            }
        }

        /// <summary>
        /// Passing empty text here would clear HasError, since HasError only tests whether the
        /// message is empty.
        /// </summary>
        private void SetError(string error)
        {
            _errorMessage = error;
        }

        /// <summary>
        /// Prefers the short description when it has any character other than whitespace, and
        /// returns that text untrimmed. Otherwise it returns the full description, which may itself
        /// be null or empty.
        /// </summary>
        private string GetFixtureDescription(LtgSModel infoLtgS)
        {
            if (infoLtgS.SShortDescription != null && infoLtgS.SShortDescription.Trim().Length > 0)
            {
                return infoLtgS.SShortDescription;
            }
            return infoLtgS.SDescription;
        }

        /// <summary>
        /// Counts the fixture rows that point at this schedule entry. FixtureListDb must already be
        /// loaded.
        /// </summary>
        private int GetFixtureQuantityByType(LtgSModel infoLtgS)
        {
            return FixtureListDb.Count(a => a.IxLtgS == infoLtgS.IxLtgS);
        }

        /// <summary>
        /// Same count, limited to one room. For example, three rows with this schedule in room 12
        /// give 3 for ixRoomL 12.
        /// </summary>
        private int GetFixtureQuantityByTypeAndRoom(LtgSModel infoLtgS, int ixRoomL)
        {
            return FixtureListDb.Count(a => a.IxLtgS == infoLtgS.IxLtgS && a.IxRoomL == ixRoomL);
        }

        /// <summary>
        /// Missing second and third lamp counts count as zero. Convert.ToInt32 rounds a fractional
        /// double to the nearest whole number, with halves going to the even neighbour, so 2.5
        /// becomes 2.
        /// </summary>
        private int GetNumLampsFromLtgS(LtgSModel infoLtgS)
        {
            int noLamp1 = Convert.ToInt32(infoLtgS.NO_LAMP1);
            int noLamp2 = Convert.ToInt32(infoLtgS.NO_LAMP2 ?? 0.0);
            int noLamp3 = Convert.ToInt32(infoLtgS.NO_LAMP3 ?? 0.0);

            return noLamp1 + noLamp2 + noLamp3;
        }

        /// <summary>
        /// Adds fixture watts and lamp watts. For example, a schedule entry with 60 fixture watts
        /// and two 15 W lamps gives 60 + 30 = 90.
        /// </summary>
        private double GetTotalWattsFromLtgS(LtgSModel infoLtgS)
        {
            double fixtureWatts = GetFixtureWattsFromLtgS(infoLtgS);
            double lampWatts    = GetLampWattsFromLtgS(infoLtgS);

            double totalWatts = fixtureWatts + lampWatts;

            return totalWatts;
        }

        /// <summary>
        /// Multiplies each lamp wattage by its rounded count, with empty slots 2 and 3 counting as
        /// zero. For example, 2 lamps of 32 W plus 1 lamp of 17 W, with slot 3 empty, give 64 + 17
        /// + 0 = 81.
        /// </summary>
        private double GetLampWattsFromLtgS(LtgSModel infoLtgS)
        {
            int noLamp1 = Convert.ToInt32(infoLtgS.NO_LAMP1);
            int noLamp2 = Convert.ToInt32(infoLtgS.NO_LAMP2 ?? 0.0);
            int noLamp3 = Convert.ToInt32(infoLtgS.NO_LAMP3 ?? 0.0);

            double lamp1Watts = infoLtgS.WATTS_LAMP1 * noLamp1;
            double lamp2Watts = (infoLtgS.WATTS_LAMP2 ?? 0.0) * noLamp2;
            double lamp3Watts = (infoLtgS.WATTS_LAMP3 ?? 0.0) * noLamp3;

            double totalLampWatts = lamp1Watts + lamp2Watts + lamp3Watts;

            return totalLampWatts;
        }

        /// <summary>
        /// Uses the energy wattage when it is set and not zero. Otherwise it adds the three kVA
        /// values and multiplies by 1000, so 0.05 + 0.02 + 0 gives 70. This is the value written as
        /// fixtureWattage.
        /// </summary>
        private double GetFixtureWattsFromLtgS(LtgSModel infoLtgS)
        {
            double fixtureWatts = infoLtgS.DEnergyWattsOrDefault;
            if (infoLtgS.DEnergyWatts == null || infoLtgS.DEnergyWatts == 0)
            {
                fixtureWatts  = infoLtgS.KVA1;
                fixtureWatts += infoLtgS.KVA2OrDefault;
                fixtureWatts += infoLtgS.KVA3OrDefault;
                fixtureWatts  = fixtureWatts * 1000.0;
            }

            return fixtureWatts;
        }

        /// <summary>
        /// Spaces in the first ballast value become underscores, so LOW POWER becomes LOW_POWER.
        /// Null or empty input comes back unchanged.
        /// </summary>
        private String GetBallastFromLtgS(LtgSModel infoLtgS)
        {
            String ballast = infoLtgS.BALLAST1;
            if (!string.IsNullOrEmpty(ballast))
            {
                ballast = ballast.Replace(" ", "_");
            }
            return ballast;
        }

        /// <summary>
        /// Returns the largest numeric key among activityUse elements, treating a key that does not
        /// parse as 0. Max on an empty sequence throws InvalidOperationException, so at least one
        /// key element must exist.
        /// </summary>
        private int GetHighestActivityUseKeyValue()
        {
            IEnumerable<XElement> elements = XmlFileHelper.GetElementsByXPath("/lighting/activityUses/activityUse/key");
            int value = 0;
            int max = elements.Select(element => int.TryParse(element.Value, out value) ? value : 0).Max();
            return max;
        }

        /// <summary>
        /// Post-increment: the first call returns 0, then 1, 2 and so on. ExportToCxl resets the
        /// counter to 0 but ExportToXml does not, so in XML exports it continues from its current
        /// value.
        /// </summary>
        private int GenerateRoomPosition()
        {
            int value = RoomPosition;
            RoomPosition++;
            return value;
        }

        /// <summary>
        /// Mean length of the input and of every ActivityType description, with the input counted
        /// once. For example, an input of 10 characters and two descriptions of 20 and 30
        /// characters give (10 + 20 + 30) / 3 = 20.
        /// </summary>
        private double GetAverageActivityTypeDescriptionLength(string input)
        {
            int total = input.Length;
            int count = 1;
            foreach (ActivityType type in Enum.GetValues(typeof(ActivityType)))
            {
                string desc = type.GetDescription();
                total += desc.Length;
                count++;
            }

            double average = (double)total / count;
            return average;
        }

        /// <summary>
        /// Matches by edit distance. Each type scores the smaller distance, either to its
        /// description or to its enum name with the prefix dropped and underscores replaced by
        /// spaces. A type wins only when its score is below 70 percent of the average length and
        /// below every earlier winner, so ties keep the earlier type. With an average of 20 the
        /// first bar is 14. When no type clears the bar, the result is ACTIVITY_COMMON_OFFICE.
        /// </summary>
        private ActivityType FindClosestActivityTypeMatch(string input)
        {
            double average         = GetAverageActivityTypeDescriptionLength(input);
            double leastLevenshtein = average * 0.7;

            ActivityType activityType = ActivityType.ACTIVITY_COMMON_OFFICE;

            foreach (ActivityType type in Enum.GetValues(typeof(ActivityType)))
            {
                var    descDescription = type.GetDescription();
                var    descLevenshtein = DMUtil.LevenshteinDistance(input, descDescription);
                // ACTIVITY_COMMON_OFFICE becomes COMMON OFFICE, and the input is compared against
                // this uppercase text.
                var    enumDescription = type.ToString().Replace("ACTIVITY_", "").Replace('_', ' ');
                var    enumLevenshtein = DMUtil.LevenshteinDistance(input, enumDescription);
                double minLevenshtein  = Math.Min(descLevenshtein, enumLevenshtein);
                if (minLevenshtein < leastLevenshtein)
                {
                    leastLevenshtein = minLevenshtein;
                    activityType     = type;
                }
            }

            return activityType;
        }

        /// <summary>
        /// Picks the type with the highest similarity, taking for each type the better score of its
        /// description and its shortened enum name. The score must exceed the bar and strictly beat
        /// the best so far, so ties keep the earlier type. When nothing clears the bar, the result
        /// is ACTIVITY_COMMON_OFFICE. CreateActivityUseElement uses this method on the room
        /// schedule description, and that description must not be null because its Length is read.
        /// </summary>
        private ActivityType FindClosestActivityTypeMatchJaccard(string input)
        {
            double mostJaccard   = 0;
            // For example, a 5-character input such as Lobby needs a score above 0.4. A
            // 16-character input such as Open Office Area needs a score above 0.7.
            double minJaccard    = input.Length < 10 ? 0.4 : 0.7;
            var    activityType = ActivityType.ACTIVITY_COMMON_OFFICE;

            foreach (ActivityType type in Enum.GetValues(typeof(ActivityType)))
            {
                var    descDescription = type.GetDescription();
                double descJaccard     = DMUtil.CalculateJaccardSimilarity(input, descDescription);

                string enumDescription = type.ToString().Replace("ACTIVITY_", "").Replace('_', ' ');
                double enumJaccard     = DMUtil.CalculateJaccardSimilarity(input, enumDescription);

                var maxJaccard = Math.Max(descJaccard, enumJaccard);
                if (maxJaccard > minJaccard && maxJaccard > mostJaccard)
                {
                    mostJaccard  = maxJaccard;
                    activityType = type;
                }
            }

            return activityType;
        }

        /// <summary>
        /// Returns null when the file is not loaded. Otherwise it returns the distinct, non-empty
        /// areaDescription values of activityUse elements in document order.
        /// </summary>
        private List<string> GetRoomNamesFromXml()
        {
            List<string> roomNames = null;
            if (XmlFileHelper.IsLoaded)
            {
                roomNames = new List<string>();

                IEnumerable<XElement> activityUseElements = XmlFileHelper.GetElements("activityUse");
                string                roomName;
                foreach (XElement activityUseElement in activityUseElements)
                {
                    roomName = XmlFileHelper.GetElementValueByName(activityUseElement, "areaDescription");
                    if (!string.IsNullOrEmpty(roomName) && !roomNames.Contains(roomName))
                        roomNames.Add(roomName);
                }
            }
            return roomNames;
        }

        /// <summary>
        /// Finds the wholeBldgUse element whose areaDescription child equals the room name. Returns
        /// null when the file is not loaded or the name is empty.
        /// </summary>
        private XElement GetWholeBldgUseElementFromXml(string roomName)
        {
            if (IsXmlLoaded && !string.IsNullOrEmpty(roomName))
            {
                return XmlFileHelper.GetParentElementByChildValue("wholeBldgUse", "areaDescription", roomName);
            }
            return null;
        }

        /// <summary>
        /// Same lookup for activityUse elements, with the same null cases.
        /// </summary>
        private XElement GetActivityUseElementFromXml(string roomName)
        {
            if (IsXmlLoaded && !string.IsNullOrEmpty(roomName))
            {
                return XmlFileHelper.GetParentElementByChildValue("activityUse", "areaDescription", roomName);
            }
            return null;
        }

        /// <summary>
        /// Rebuilds both room lists from the database. FixtureListDb must be loaded first, because
        /// the pseudo room test reads it. When the database is not ready, both lists stay empty and
        /// no interior element is built.
        /// </summary>
        private void LoadRoomsFromDb()
        {
            StepDescription = "loading rooms from database";

            RoomListDb         = new List<RoomLModel>();
            RoomScheduleListDb = new List<RoomSModel>();

            if (IsDbReady)
            {
                tblRoomS tblRoomS = new tblRoomS(DbElec);
                if (tblRoomS.First())
                {
                    do
                    {
                        RoomSModel roomS = new RoomSModel(tblRoomS);
                        RoomScheduleListDb.Add(roomS);

                    } while (tblRoomS.Next());

                    // Add pseudo room for when none is specified (0)
                    RoomScheduleListDb.Add(new RoomSModel(0, NoRoomSpecifiedStr));
                }

                // Add pseudo room for when none is specified (0)
                if (FixtureListDb.Any(a => a.IxRoomL == 0))
                {
                    // Added before the database rooms, so the pseudo room is exported first. It is
                    // added only when some fixture row has room index 0.
                    RoomListDb.Add(new RoomLModel(0, 0, NoRoomSpecifiedStr));
                }

                tblRoomL tblRoomL = new tblRoomL(DbElec);
                if (tblRoomL.First())
                {
                    do
                    {
                        RoomLModel roomL = new RoomLModel(tblRoomL);
                        RoomListDb.Add(roomL);

                    } while (tblRoomL.Next());
                }
            }
        }

        /// <summary>
        /// Routes the export by file kind. Both paths return true only when the document changed
        /// and Save succeeded, and an error recorded earlier stops the export before any reading.
        /// </summary>
        private bool Export()
        {
            if (HasError)
            {
                return false;
            }

            if (IsCxlFile)
            {
                return ExportToCxl();
            }

            return ExportToXml();
        }

        /// <summary>
        /// Order matters. Building information comes first because it sets BldgUseType for
        /// IsWholeBldg, and it fails when the file has no building areas. Fixtures load before
        /// rooms because room loading reads the fixture list. Each successful upsert marks the
        /// document as changed. Returns false without saving when building information fails or
        /// nothing changed.
        /// </summary>
        private bool ExportToXml()
        {
            bool isChanged = false;
            if (LoadBuildingInfoFromXml())
            {
                LoadFixturesFromDb();
                LoadRoomsFromDb();

                if (RoomListDb != null)
                {
                    foreach (RoomLModel roomLInfo in RoomListDb)
                    {
                        StepDescription = " creating interior element " + roomLInfo.Number;
                        XElement interiorUseElement = CreateInteriorUseElement(roomLInfo);
                        if (interiorUseElement != null)
                        {
                            StepDescription = "inserting interior element " + roomLInfo.Number;
                            if (UpsertInteriorUseElement(interiorUseElement))
                            {
                                isChanged = true;
                            }
                        }
                    }
                }

                if (LightingGroupListDb != null && LightingGroupListDb.Count > 0)
                {
                    // Exterior uses are written only when the zone type could be set, and setting
                    // it fails only when the file has no lighting element.
                    if (SetExteriorLightingZoneType())
                    {
                        foreach (LtgGroupModel lightingGroup in LightingGroupListDb)
                        {
                            StepDescription = "creating exterior element " + lightingGroup.Name;
                            XElement exteriorUseElement = CreateExteriorUseElement(lightingGroup);
                            if (exteriorUseElement != null)
                            {
                                StepDescription = "updating exterior element " + lightingGroup.Name;
                                if (UpsertExteriorUseElement(exteriorUseElement))
                                {
                                    isChanged = true;
                                }
                            }
                        }
                    }
                }

                if (isChanged)
                {
                    StepDescription = "saving the file";
                    // The result of Save becomes the return value, so a failed save reports as a
                    // failed export.
                    return XmlFileHelper.Save();
                }
            }
            return isChanged;
        }

        /// <summary>
        /// Makes sure the lighting element carries a zone type. With no existing value, new zone
        /// elements set to EXT_ZONE_OTHER are appended. An existing EXT_ZONE_UNSPECIFIED is
        /// overwritten with EXT_ZONE_OTHER, and any other existing value is left alone. Returns
        /// false only when there is no lighting element.
        /// </summary>
        private bool SetExteriorLightingZoneType()
        {
            var ltgElement = XmlFileHelper.GetElementByName("lighting");
            if (ltgElement == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(ExteriorLightingZoneTypeValue))
            {
                XElement zoneTypeElement = null;
                if (ltgElement != null)
                {
                    if (IsCxlFile)
                    {
                        // CXL files get the zone type name and its numeric enum value as two
                        // separate elements.
                        zoneTypeElement = new XElement("exteriorLightingZoneType", ExteriorLightingZoneType.EXT_ZONE_OTHER.ToString());
                        var zoneElement = new XElement("exteriorLightingZone", (int)ExteriorLightingZoneType.EXT_ZONE_OTHER);
                        ltgElement.Add(zoneTypeElement);
                        ltgElement.Add(zoneElement);
                    }
                    else
                    {
                        zoneTypeElement = new XElement("exteriorLightingZoneType", ExteriorLightingZoneType.EXT_ZONE_OTHER.ToString());
                        ltgElement.Add(zoneTypeElement);
                    }
                    return (zoneTypeElement != null);
                }
            }
            else if (ExteriorLightingZoneTypeValue == ExteriorLightingZoneType.EXT_ZONE_UNSPECIFIED.ToString())
            {
                if (IsCxlFile)
                {
                    XmlFileHelper.SetElementByName("exteriorLightingZone", (int)ExteriorLightingZoneType.EXT_ZONE_OTHER);
                    XmlFileHelper.SetElementByName("exteriorLightingZoneType", ExteriorLightingZoneType.EXT_ZONE_OTHER.ToString());
                }
                else
                {
                    XmlFileHelper.SetElementByName("exteriorLightingZoneType", ExteriorLightingZoneType.EXT_ZONE_OTHER.ToString());
                }
                return true;
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Follows the same sequence as ExportToXml, with two differences. The list position
        /// counter restarts at 0. Whenever lighting groups exist, the zone elements are set to
        /// EXT_ZONE_OTHER directly, whatever the file held before. Returns false when nothing
        /// changed.
        /// </summary>
        private bool ExportToCxl()
        {
            bool isChanged = false;

            // Reset the room positions (for when exporting the next time).
            RoomPosition = 0;

            if (LoadBuildingInfoFromXml())
            {
                LoadFixturesFromDb();
                LoadRoomsFromDb();

                if (RoomListDb != null)
                {
                    foreach (RoomLModel roomLInfo in RoomListDb)
                    {
                        StepDescription = "creating interior element " + roomLInfo.Number;
                        XElement interiorUseElement = CreateInteriorUseElement(roomLInfo);
                        if (interiorUseElement != null)
                        {
                            StepDescription = "inserting interior element " + roomLInfo.Number;
                            if (UpsertInteriorUseElement(interiorUseElement))
                            {
                                isChanged = true;
                            }
                        }
                    }
                }

                // Groups exist here only when the group table has rows, and the zone values are
                // overwritten before any exterior use is built.
                if (LightingGroupListDb != null && LightingGroupListDb.Count > 0)
                {
                    // these are hardcoded values
                    XmlFileHelper.SetElementByName("exteriorLightingZone", (int)ExteriorLightingZoneType.EXT_ZONE_OTHER);
                    XmlFileHelper.SetElementByName("exteriorLightingZoneType", ExteriorLightingZoneType.EXT_ZONE_OTHER.ToString());

                    foreach (LtgGroupModel lightingGroup in LightingGroupListDb)
                    {
                        StepDescription = "creating exterior element " + lightingGroup.Name;
                        XElement exteriorUseElement = CreateExteriorUseElement(lightingGroup);
                        if (exteriorUseElement != null)
                        {
                            StepDescription = "updating exterior element " + lightingGroup.Name;
                            if (UpsertExteriorUseElement(exteriorUseElement))
                            {
                                isChanged = true;
                            }
                        }
                    }
                }

                if (isChanged)
                {
                    StepDescription = "saving the file";
                    return XmlFileHelper.Save();
                }
            }

            return false;
        }

        /// <summary>
        /// Reads projectType, bldgUseType, the wholeBldgUse key and areaDescription pairs, and the
        /// exterior zone type. Returns true only when at least one wholeBldgUse exists, and
        /// otherwise records an error asking the user to add a building area. Returns false without
        /// an error when the file is not loaded.
        /// </summary>
        private bool LoadBuildingInfoFromXml()
        {
            StepDescription = " loading building information";
            bool roomsFound = false;

            if (IsXmlLoaded)
            {
                XElement projectTypeElement = XmlFileHelper.GetElementByName("projectType");
                if (projectTypeElement != null)
                {
                    ProjectType = projectTypeElement.Value;
                }
                XElement bldgUseTypeElement = XmlFileHelper.GetElementByName("bldgUseType");
                if (bldgUseTypeElement != null)
                {
                    BldgUseType = bldgUseTypeElement.Value;
                }

                WholeBldgUses = new Dictionary<string, string>();

                IEnumerable<XElement> wholeBldgUses = XmlFileHelper.GetElementsByXPath("//ns:wholeBldgUses/ns:wholeBldgUse");
                foreach (var wholeBldgUse in wholeBldgUses)
                {
                    var key      = XmlFileHelper.GetElementValueByName(wholeBldgUse, "key");
                    var roomName = XmlFileHelper.GetElementValueByName(wholeBldgUse, "areaDescription");
                    // Dictionary.Add throws ArgumentException on a repeated key, so two
                    // wholeBldgUse elements with the same key abort the export into the catch
                    // block of UpdateWeb.
                    WholeBldgUses.Add(key, roomName);
                }

                if (WholeBldgUses.Count > 0)
                {
                    roomsFound = true;
                }
                else
                {
                    SetError("No building areas were found in the COMcheck file. Please create at least one building area using the COMcheck web tool, then reattempt the update in DorleRa.");
                    roomsFound = false;
                }

                var extLtgZoneType = XmlFileHelper.GetElementByXPath("//ns:lighting/ns:exteriorLightingZoneType");
                if (extLtgZoneType != null)
                {
                    ExteriorLightingZoneTypeValue = extLtgZoneType.Value;
                }
            }

            return roomsFound;
        }

        /// <summary>
        /// Keeps the trimmed text before the first opening parenthesis, so Canopy (Special feature
        /// area, 120 ft2) gives Canopy. Text without a parenthesis is only trimmed, and null or
        /// empty input gives empty text.
        /// </summary>
        private string GetExteriorLightingSpaceDescription(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            int idxOfParen = input.IndexOf('(');
            if (idxOfParen == -1)
            {
                return input.Trim();
            }
            string descriptionOnly = input.Substring(0, idxOfParen);
            return descriptionOnly.Trim();
        }

        /// <summary>
        /// The new element needs a non-empty areaDescription, or nothing is written. The building
        /// use type decides whether an existing wholeBldgUse or activityUse with the same area text
        /// is looked up, and a match is replaced. Otherwise the element goes to the helper's
        /// UpsertElement under the matching container. A found match always counts as a change, so
        /// rooms already in the file cause it to be saved again.
        /// </summary>
        private bool UpsertInteriorUseElement(XElement newElement)
        {
            if (newElement == null)
                return false;

            var area = newElement.ElementWithDefaultNS("areaDescription");
            if (area == null)
                return false;

            var roomName = area.Value;
            if (string.IsNullOrEmpty(roomName))
                return false;

            XElement workingElement = null;
            if (IsWholeBldg())
            {
                workingElement = XmlFileHelper.GetElementByParentChildValue("wholeBldgUse", "areaDescription", roomName);
            }
            else
            {
                workingElement = XmlFileHelper.GetElementByParentChildValue("activityUse", "areaDescription", roomName);
            }

            if (workingElement != null)
            {
                workingElement.ReplaceWith(newElement);
                return true;
            }

            if (IsWholeBldg())
            {
                return XmlFileHelper.UpsertElement("wholeBldgUses", newElement, "areaDescription");
            }
            else
            {
                return XmlFileHelper.UpsertElement("activityUses", newElement, "areaDescription");
            }
        }

        private XName NsWrapper(string elementName)
        {
            return XmlFileHelper.GetNsElementName(elementName);
        }

        /// <summary>
        /// Strips one CDATA wrapper when the text both starts and ends with it, then trims. For
        /// example, &lt;![CDATA[ Room 1 ]]&gt; gives Room 1, and null or empty input gives empty
        /// text.
        /// </summary>
        private string NormalizeXmlValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            if (value.StartsWith("<![CDATA[") && value.EndsWith("]]>"))
            {
                // Remove the CDATA wrapper (9 chars header, 3 chars footer)
                value = value.Substring(9, value.Length - 9 - 3);
            }

            return value.Trim();
        }

        /// <summary>
        /// Uses the same replace-or-insert rule as interior uses, keyed on areaDescription under
        /// exteriorUse and exteriorUses. Any exception is swallowed and reported as no change, so
        /// one failing group does not stop the others.
        /// </summary>
        private bool UpsertExteriorUseElement(XElement newExteriorUseElement)
        {
            try
            {
                var area = newExteriorUseElement.ElementWithDefaultNS("areaDescription");
                if (area == null)
                    return false;

                var areaDescription = area.Value;
                if (string.IsNullOrEmpty(areaDescription))
                    return false;

                XElement workingElement = XmlFileHelper.GetElementByParentChildValue("exteriorUse", "areaDescription", areaDescription);
                if (workingElement != null)
                {
                    workingElement.ReplaceWith(newExteriorUseElement);
                    return true;
                }
                return XmlFileHelper.UpsertElement("exteriorUses", newExteriorUseElement, "areaDescription");
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Whole numbers are written without decimals, others with two, e.g. 120.0 gives "120" and
        /// 12.5 gives "12.50", with a decimal point in any culture.
        /// </summary>
        private string StrFormatDouble(double value)
        {
            if (value % 1 == 0)
            {
                return ((int)value).ToString();
            }
            return value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unknown text and TRACK_LIGHTING both become LED, so every fixture has a lighting type
        /// and track lighting is never written as such.
        /// </summary>
        private LightingType GetLightingType(string lightingTypeString)
        {
            LightingType lightingType;
            if (!TryParseEnum(lightingTypeString, out lightingType))
            {
                lightingType = LightingType.LED;
            }
            else if (lightingType == LightingType.TRACK_LIGHTING)
            {
                lightingType = LightingType.LED;
            }
            return lightingType;
        }

        /// <summary>
        /// Accepts only an exact, case-sensitive member name, so numeric text or different casing
        /// fails and gives default(TEnum). Enum.IsDefined throws ArgumentNullException when value
        /// is null.
        /// </summary>
        public static bool TryParseEnum<TEnum>(string value, out TEnum result) where TEnum : struct
        {
            if ((Enum.IsDefined(typeof(TEnum), value)))
            {
                result = (TEnum)Enum.Parse(typeof(TEnum), value);
                return true;
            }
            result = default(TEnum);
            return false;
        }

        /// <summary>
        /// Turns the schedule's fixture type code into the label written to fixtureType in CXL
        /// files. CreateFixture writes empty text for codes missing from this table.
        /// </summary>
        private static Dictionary<string, string> FixtureTypeConvert = new Dictionary<string, string>
        {
            { "LONG_FLUOR"    , "Linear Fluorescent"  },
            { "COMP_FLUOR"    , "Compact Fluorescent" },
            { "HID"           , "HID"                 },
            { "INCANDESCENT"  , "Incandescent"        },
            { "HALOGEN"       , "Halogen"             },
            { "TRACK_LIGHTING", "Track Lighting"      },
            { "LED"           , "LED"                 },
            { "INDUCTION"     , "Induction"           },
        };

        /*
         * Special case for Incandescent which needs to be 'Incandescent Other'.
         */
        private static Dictionary<LightingType, string> LampTypeOther = new Dictionary<LightingType, string>{
            { LightingType.LONG_FLUOR    , "Other"                },
            { LightingType.COMP_FLUOR    , "Other"                },
            { LightingType.HID           , "Other"                },
            { LightingType.INCANDESCENT  , "Incandescent Other"   },
            { LightingType.HALOGEN       , "Other"                },
            { LightingType.TRACK_LIGHTING, ""                     },
            { LightingType.LED           , "Other"                },
            { LightingType.INDUCTION     , "Other"                },
        };

        /// <summary>
        /// CXL files take the label for each lighting type from LampTypeOther, where a type not in
        /// the table yields null. XML files always get NONE.
        /// </summary>
        private string GetLampTypeOther(LightingType lightingType)
        {
            string lampTypeOther;
            if (IsCxlFile)
            {
                LampTypeOther.TryGetValue(lightingType, out lampTypeOther);
            }
            else
            {
                lampTypeOther = "NONE";
            }
            return lampTypeOther;
        }

        /// <summary>
        /// Power density for each exterior type, read together with the unit from
        /// ExteriorTypeUnitLookup under the same key. CreateExteriorUseElement reads only the
        /// EXTERIOR_SPECIAL_FEATURE entry.
        /// </summary>
        private static Dictionary<ExteriorType, double> ExteriorPowerDensityLookup = new Dictionary<ExteriorType, double>
        {
            { ExteriorType.EXTERIOR_ATM_NIGHT_DEPOSIT        , 90               },
            { ExteriorType.EXTERIOR_DRIVE_UP_WINDOW          , 400              },
            { ExteriorType.EXTERIOR_DRIVEWAY                 , 0.1              },
            { ExteriorType.EXTERIOR_EMERGENCY_SERVICES       , 0.5              },
            { ExteriorType.EXTERIOR_ENTRY_CANOPY             , 0.4              },
            { ExteriorType.EXTERIOR_SALES_CANOPY             , 0.8              },
            { ExteriorType.EXTERIOR_GUARDED_FACILITY         , 0.75             },
            { ExteriorType.EXTERIOR_ILLUMINATED_AREA_WALL    , 0.15             },
            { ExteriorType.EXTERIOR_ILLUMINATED_LENGTH_WALL  , 3.75             },
            { ExteriorType.EXTERIOR_MAIN_ENTRY               , 30               },
            { ExteriorType.EXTERIOR_OTHER_ENTRY              , 20               },
            { ExteriorType.EXTERIOR_OUTDOOR_SALES            , 0.5              },
            { ExteriorType.EXTERIOR_PARKING_AREA             , 0.1              },
            { ExteriorType.EXTERIOR_PARKING_NEAR_24_HOUR_RETAIL, 800            },
            { ExteriorType.EXTERIOR_PLAZA_AREA               , 0.16             },
            { ExteriorType.EXTERIOR_PEDESTRIAN_TUNNEL        , 0.2              },
            { ExteriorType.EXTERIOR_SALES_LOT_STREET_FRONTAGE, 10               },
            { ExteriorType.EXTERIOR_SPECIAL_FEATURE          , 0.16             },
            { ExteriorType.EXTERIOR_STAIRWAY                 , 1                },
        };

        /// <summary>
        /// Power density written into new activityUse elements. An activity type missing from this
        /// table gets 0.0 through TryGetValue.
        /// </summary>
        public static Dictionary<ActivityType, double> InteriorPowerDensityLookup = new Dictionary<ActivityType, double>
        {
            { ActivityType.ACTIVITY_AUTO_REPAIR       , 0.9 },
            { ActivityType.ACTIVITY_LAW_COURTHOUSE    , 1.2 },
            { ActivityType.ACTIVITY_COMMON_CONFERENCE_HALL, 1.2 },
            { ActivityType.ACTIVITY_FOOD_LOUNGE       , 1.3 },
            { ActivityType.ACTIVITY_FOOD_CAFETERIA    , 1.4 },
            { ActivityType.ACTIVITY_COMMON_DORM       , 1   },
            { ActivityType.ACTIVITY_GYM_EXERCISE      , 1   },
            { ActivityType.ACTIVITY_COMMON_HOSPITAL   , 1.2 },
            { ActivityType.ACTIVITY_COMMON_HOTEL      , 1   },
            { ActivityType.ACTIVITY_COMMON_MANUFACTURING, 1.3 },
            { ActivityType.ACTIVITY_COMMON_MOTEL      , 1   },
            { ActivityType.ACTIVITY_MULTIFAMILY       , 0.7 },
            { ActivityType.ACTIVITY_COMMON_OFFICE     , 1   },
            { ActivityType.ACTIVITY_COMMON_RELIGIOUS  , 1.3 },
        };

        /// <summary>
        /// Internal load written into new activityUse elements, keyed like
        /// InteriorPowerDensityLookup. Missing types also get 0.0.
        /// </summary>
        public static Dictionary<ActivityType, double> InternalLoadLookup = new Dictionary<ActivityType, double>
        {
            { ActivityType.ACTIVITY_AUTO_REPAIR       , 1.74 },
            { ActivityType.ACTIVITY_LAW_COURTHOUSE    , 1.8  },
            { ActivityType.ACTIVITY_COMMON_CONFERENCE_HALL, 2.4  },
            { ActivityType.ACTIVITY_FOOD_LOUNGE       , 1.67 },
            { ActivityType.ACTIVITY_FOOD_CAFETERIA    , 1.97 },
            { ActivityType.ACTIVITY_COMMON_DORM       , 1.42 },
            { ActivityType.ACTIVITY_GYM_EXERCISE      , 2.25 },
            { ActivityType.ACTIVITY_COMMON_HOSPITAL   , 2.34 },
            { ActivityType.ACTIVITY_COMMON_HOTEL      , 1.62 },
            { ActivityType.ACTIVITY_COMMON_MANUFACTURING, 2.82 },
            { ActivityType.ACTIVITY_COMMON_MOTEL      , 1.92 },
            { ActivityType.ACTIVITY_MULTIFAMILY       , 1.42 },
            { ActivityType.ACTIVITY_COMMON_OFFICE     , 1.7  },
            { ActivityType.ACTIVITY_COMMON_RELIGIOUS  , 3.05 },
        };

        /// <summary>
        /// Unit text written to quantityUnits and placed in the CXL exterior lighting space
        /// description.
        /// </summary>
        private static Dictionary<ExteriorType, string> ExteriorTypeUnitLookup = new Dictionary<ExteriorType, string>
        {
            { ExteriorType.EXTERIOR_ATM_NIGHT_DEPOSIT        , "machines" },
            { ExteriorType.EXTERIOR_DRIVE_UP_WINDOW          , "windows or doors" },
            { ExteriorType.EXTERIOR_DRIVEWAY                 , "ft2" },
            { ExteriorType.EXTERIOR_EMERGENCY_SERVICES       , "ft2" },
            { ExteriorType.EXTERIOR_ENTRY_CANOPY             , "ft2" },
            { ExteriorType.EXTERIOR_SALES_CANOPY             , "ft2" },
            { ExteriorType.EXTERIOR_GUARDED_FACILITY         , "ft2" },
            { ExteriorType.EXTERIOR_ILLUMINATED_AREA_WALL    , "ft2" },
            { ExteriorType.EXTERIOR_ILLUMINATED_LENGTH_WALL  , "ft" },
            { ExteriorType.EXTERIOR_MAIN_ENTRY               , "ft of door width" },
            { ExteriorType.EXTERIOR_OTHER_ENTRY              , "ft of door width" },
            { ExteriorType.EXTERIOR_OUTDOOR_SALES            , "ft2" },
            { ExteriorType.EXTERIOR_PARKING_AREA             , "ft2" },
            { ExteriorType.EXTERIOR_PARKING_NEAR_24_HOUR_RETAIL, "main entrys" },
            { ExteriorType.EXTERIOR_PLAZA_AREA               , "ft2" },
            { ExteriorType.EXTERIOR_PEDESTRIAN_TUNNEL        , "ft2" },
            { ExteriorType.EXTERIOR_SALES_LOT_STREET_FRONTAGE, "ft" },
            { ExteriorType.EXTERIOR_SPECIAL_FEATURE          , "ft2" },
            { ExteriorType.EXTERIOR_STAIRWAY                 , "ft2" },
        };

        /// <summary>
        /// Readable exterior type name placed inside the CXL exterior lighting space description.
        /// </summary>
        private static Dictionary<ExteriorType, string> ExteriorTypeDescLookup = new Dictionary<ExteriorType, string>
        {
            { ExteriorType.EXTERIOR_ATM_NIGHT_DEPOSIT        , "ATM/Night depository location" },
            { ExteriorType.EXTERIOR_DRIVE_UP_WINDOW          , "Drive-up windows/doors" },
            { ExteriorType.EXTERIOR_DRIVEWAY                 , "Driveway" },
            { ExteriorType.EXTERIOR_EMERGENCY_SERVICES       , "Emergency services, loading area" },
            { ExteriorType.EXTERIOR_ENTRY_CANOPY             , "Entry canopy" },
            { ExteriorType.EXTERIOR_SALES_CANOPY             , "Free standing/attached sales canopy" },
            { ExteriorType.EXTERIOR_GUARDED_FACILITY         , "Guarded facility, entrance/inspection area" },
            { ExteriorType.EXTERIOR_ILLUMINATED_AREA_WALL    , "Illuminated area of facade wall or surface" },
            { ExteriorType.EXTERIOR_ILLUMINATED_LENGTH_WALL  , "Illuminated length of facade wall or surface" },
            { ExteriorType.EXTERIOR_MAIN_ENTRY               , "Main entry" },
            { ExteriorType.EXTERIOR_OTHER_ENTRY              , "Other door" },
            { ExteriorType.EXTERIOR_OUTDOOR_SALES            , "Outdoor sales area/lot" },
            { ExteriorType.EXTERIOR_PARKING_AREA             , "Parking area" },
            { ExteriorType.EXTERIOR_PARKING_NEAR_24_HOUR_RETAIL, "Parking near 24-hour retail entrance" },
            { ExteriorType.EXTERIOR_PLAZA_AREA               , "Plaza area" },
            { ExteriorType.EXTERIOR_PEDESTRIAN_TUNNEL        , "Pedestrian tunnel" },
            { ExteriorType.EXTERIOR_SALES_LOT_STREET_FRONTAGE, "Sales lot street frontage" },
            { ExteriorType.EXTERIOR_SPECIAL_FEATURE          , "Special feature area" },
            { ExteriorType.EXTERIOR_STAIRWAY                 , "Stairway" }
        };

        /// <summary>
        /// Builds or updates the exterior use element for one lighting group. Only groups with a
        /// positive index and a name qualify. Null is returned when none of the group's fixture
        /// rows maps to a schedule entry that is not exempt. Every group is typed
        /// EXTERIOR_SPECIAL_FEATURE, with the group area as its quantity. An existing exteriorUse
        /// with the same areaDescription is changed in place; otherwise a new one is built in CXL
        /// or XML layout.
        /// </summary>
        private XElement CreateExteriorUseElement(LtgGroupModel ltgGroup)
        {
            if (ltgGroup == null)
            {
                return null;
            }

            if (ltgGroup.IxLtgGroup > 0 && !string.IsNullOrEmpty(ltgGroup.Name))
            {
                List<Fixture> fixtures = null;

                // get all fixtures in this lighting group
                IEnumerable<IGrouping<long, LtgLModel>> groupedFixtures = FixtureListDb.Where(a => a.IxLtgGroup == ltgGroup.IxLtgGroup && (a.IExempt != -1 || a.IExempt == null)).GroupBy(a => a.IxLtgS);
                // Rows flagged with IExempt -1 are left out, and the rest are grouped by schedule
                // index. For example, three rows of schedule 7 and one of schedule 9 become two
                // fixtures with quantities 3 and 1.
                if (groupedFixtures != null && groupedFixtures.Count() > 0)
                {
                    fixtures = new List<Fixture>();
                    foreach (IGrouping<long, LtgLModel> fixtureWithCount in groupedFixtures)
                    {
                        // The long schedule key is cast to int for the lookup, and a schedule
                        // entry flagged exempt drops the whole group of rows.
                        int ixLtgS = (int)fixtureWithCount.Key;
                        LtgSModel ltgS = FixtureScheduleListDb.FirstOrDefault(a => a.IxLtgS == ixLtgS);
                        if (ltgS != null && ltgS.BExempt == false)
                        {
                            int qty = fixtureWithCount.Count();
                            Fixture fixture = CreateFixture(ltgS);
                            if (fixture != null)
                            {
                                fixture.Quantity = qty;
                                fixtures.Add(fixture);
                            }
                        }
                    }
                }

                if (fixtures == null || fixtures.Count <= 0)
                {
                    return null;
                }

                string name = ltgGroup.Name;

                ExteriorType exteriorType = ExteriorType.EXTERIOR_SPECIAL_FEATURE;

                // Both lookups use the fixed special feature type, so each group gets the ft2 unit
                // and that type's power density.
                string quantityUnits = ExteriorTypeUnitLookup[exteriorType];
                double useQuantity   = ltgGroup.Area ?? 0.0;
                double powerDensity  = ExteriorPowerDensityLookup[exteriorType];

                XElement exteriorUseElement = GetExteriorUseElementFromXml(name);
                XNamespace ns = XmlFileHelper.DefaultNamespace;
                if (exteriorUseElement == null)
                {
                    // A list position is used only when a new element is created. An element
                    // reused from the file keeps its own key.
                    int roomPosition = GenerateRoomPosition();

                    var isTradable = true;

                    if (IsCxlFile)
                    {
                        // The CXL layout wraps the name in CDATA and formats the quantity with
                        // StrFormatDouble. The XML layout writes the plain name and the raw
                        // double, with its children in a different order.
                        exteriorUseElement = new XElement(ns + "exteriorUse",
                            new XElement(ns + "key", roomPosition),
                            new XElement(ns + "exteriorType", exteriorType.ToString()),
                            new XElement(ns + "areaDescription", new XCData(name)),
                            new XElement(ns + "powerDensity", powerDensity),
                            new XElement(ns + "useQuantity", StrFormatDouble(useQuantity)),
                            new XElement(ns + "quantityUnits", quantityUnits),
                            new XElement(ns + "isTradable", isTradable)
                        );
                    }
                    else
                    {
                        exteriorUseElement = new XElement(ns + "exteriorUse",
                            new XElement(ns + "areaDescription", name),
                            new XElement(ns + "exteriorType", exteriorType.ToString()),
                            new XElement(ns + "isTradable", isTradable),
                            new XElement(ns + "powerDensity", powerDensity),
                            new XElement(ns + "quantityUnits", quantityUnits),
                            new XElement(ns + "useQuantity", useQuantity)
                        );
                    }
                }

                if (exteriorUseElement != null)
                {
                    // A missing exteriorLightingSpace is created and appended. It starts empty in
                    // XML files and with a description in CXL files.
                    XElement exteriorLightingSpaceElement = XmlFileHelper.GetElementByParentAndName(exteriorUseElement, "exteriorLightingSpace");
                    if (exteriorLightingSpaceElement == null)
                    {
                        exteriorLightingSpaceElement = CreateExteriorLightingSpaceElement(exteriorType, name, useQuantity, quantityUnits);
                        exteriorUseElement.Add(exteriorLightingSpaceElement);
                    }

                    if (exteriorLightingSpaceElement != null)
                    {
                        XElement fixturesElement = XmlFileHelper.GetElementByParentAndName(exteriorLightingSpaceElement, "fixtures");
                        if (fixturesElement == null)
                        {
                            // With no fixtures element yet, the fixtures are written with list
                            // positions 0, 1, 2 and so on.
                            XElement newFixturesElement = CreateFixturesElement(false, fixtures);
                            if (newFixturesElement != null)
                            {
                                exteriorLightingSpaceElement.Add(newFixturesElement);
                            }
                        }
                        else
                        {
                            // Existing fixtures are merged, not replaced wholesale. A fixture
                            // whose typeOfFixture (CXL) or fixtureType (XML) text equals the
                            // LF_KEY, ignoring case, is replaced. Others are appended at list
                            // position 0, and unmatched existing fixtures are kept.
                            foreach (Fixture fixture in fixtures)
                            {
                                XElement newFixtureElement = CreateFixtureElement(false, fixture, 0);
                                if (newFixtureElement != null)
                                {
                                    // The match key is the same LF_KEY text that
                                    // CreateFixtureElement writes, so exporting the same schedule
                                    // entry again replaces its fixture instead of adding a second
                                    // one.
                                    var existingFixtureElements = fixturesElement.Elements();
                                    var existingFixtureElement = existingFixtureElements.FirstOrDefault(e =>
                                    {
                                        var fixtureTypeElement = XmlFileHelper.GetElementByParentAndName(e, IsCxlFile ? "typeOfFixture" : "fixtureType");
                                        return fixtureTypeElement != null && fixtureTypeElement.Value.Equals(fixture.TypeOfFixture, StringComparison.OrdinalIgnoreCase);
                                    });
                                    if (existingFixtureElement != null)
                                    {
                                        existingFixtureElement.ReplaceWith(newFixtureElement);
                                    }
                                    else
                                    {
                                        fixturesElement.Add(newFixtureElement);
                                    }
                                }
                            }
                        }
                    }
                }

                return exteriorUseElement;
            }

            return null;
        }

        /// <summary>
        /// Copies schedule data into a Fixture. Lamp wattage is always 0, and the quantity is left
        /// for the caller to set from the row count. Returns null only for a null schedule entry.
        /// </summary>
        private Fixture CreateFixture(LtgSModel ltgSModel)
        {
            if (ltgSModel != null)
            {
                Fixture fixture = new Fixture();
                fixture.LampWattage = 0;

                LightingType lightingType = GetLightingType(ltgSModel.FixtureType);

                fixture.LightingType = lightingType.ToString();
                fixture.TypeOfFixture = ltgSModel.LF_KEY;
                fixture.Description = GetFixtureDescription(ltgSModel);

                string strFixtureType = "";
                // On a miss, TryGetValue overwrites the "" with null, which becomes "" again below.
                FixtureTypeConvert.TryGetValue(ltgSModel.FixtureType, out strFixtureType);
                fixture.FixtureType = strFixtureType ?? "";

                // The lamp type is looked up with the lighting type already changed by
                // GetLightingType, so track lighting is looked up as LED.
                fixture.LampType = GetLampTypeOther(lightingType);
                fixture.Ballast = GetBallastFromLtgS(ltgSModel);
                fixture.NumberOfLamps = GetNumLampsFromLtgS(ltgSModel);
                fixture.FixtureWattage = GetFixtureWattsFromLtgS(ltgSModel);

                return fixture;
            }

            return null;
        }

        /// <summary>
        /// Builds one fixture element in one of four layouts, chosen by interior or exterior and by
        /// file kind. Only the CXL layouts use pos, as listPosition, and only they write lamp
        /// wattage, lamp count and ballast. The XML layouts write LF_KEY as both description and
        /// fixtureType, leave lightingControls empty and set the advanced control quantity to 0.
        /// Returns null when fixture is null.
        /// </summary>
        private XElement CreateFixtureElement(bool isInterior, Fixture fixture, int pos)
        {
            XElement fixtureElement = null;
            XNamespace ns           = XmlFileHelper.DefaultNamespace;

            if (fixture != null)
            {
                if (isInterior)
                {
                    // there are slight differences in the structure of a cxl vs. xml file
                    if (IsCxlFile)
                    {
                        fixtureElement = new XElement(ns + "fixture",
                            new XElement(ns + "listPosition", pos),
                            new XElement(ns + "lampWattage", fixture.LampWattage),
                            new XElement(ns + "lightingType", fixture.LightingType),
                            new XElement(ns + "typeOfFixture", new XCData(fixture.TypeOfFixture)),
                            new XElement(ns + "description", new XCData(fixture.Description)),
                            new XElement(ns + "fixtureType", new XCData(fixture.FixtureType)),
                            new XElement(ns + "lampType", fixture.LampType)
                        );

                        // Interior CXL fixtures carry a ballast when one is set and the lighting
                        // type is not LED. Exterior CXL fixtures decide with IsFixtureFluorescent
                        // instead.
                        if (!string.IsNullOrEmpty(fixture.Ballast) && fixture.LightingType != LightingType.LED.ToString())
                        {
                            fixtureElement.Add(new XElement(ns + "ballast", fixture.Ballast));
                        }

                        fixtureElement.Add(
                            new XElement(ns + "numberOfLamps", fixture.NumberOfLamps),
                            new XElement(ns + "fixtureWattage", fixture.FixtureWattage),
                            new XElement(ns + "quantity", fixture.Quantity)
                        );
                    }
                    else
                    {
                        fixtureElement = new XElement(ns + "fixture",
                            new XElement(ns + "advControlsAllowanceAperture", 0.0),
                            new XElement(ns + "description", fixture.TypeOfFixture),
                            new XElement(ns + "fixtureType", fixture.TypeOfFixture),
                            new XElement(ns + "fixtureWattage", fixture.FixtureWattage),
                            new XElement(ns + "lampType", fixture.LampType),
                            new XElement(ns + "lightingControls"),
                            new XElement(ns + "lightingType", fixture.LightingType),
                            new XElement(ns + "quantity", fixture.Quantity),
                            new XElement(ns + "quantityWithAdvControls", 0.0)
                        );
                    }
                }
                else // exterior
                {
                    if (IsCxlFile)
                    {
                        // XElement ignores a null child, so the ballast element is left out
                        // entirely for fixtures that are not fluorescent.
                        fixtureElement = new XElement(ns + "fixture",
                            new XElement(ns + "listPosition", pos),
                            new XElement(ns + "lampWattage", fixture.LampWattage),
                            new XElement(ns + "lightingType", fixture.LightingType),
                            new XElement(ns + "typeOfFixture", new XCData(fixture.TypeOfFixture)),
                            new XElement(ns + "description", new XCData(fixture.Description)),
                            new XElement(ns + "fixtureType", new XCData(fixture.FixtureType)),
                            new XElement(ns + "lampType", fixture.LampType),
                            IsFixtureFluorescent(fixture) ? new XElement(ns + "ballast", fixture.Ballast) : null,
                            new XElement(ns + "numberOfLamps", fixture.NumberOfLamps),
                            new XElement(ns + "fixtureWattage", fixture.FixtureWattage),
                            new XElement(ns + "quantity", fixture.Quantity)
                        );
                    }
                    else
                    {
                        fixtureElement = new XElement(ns + "fixture",
                            new XElement(ns + "description", fixture.TypeOfFixture),
                            new XElement(ns + "fixtureType", fixture.TypeOfFixture),
                            new XElement(ns + "fixtureWattage", fixture.FixtureWattage),
                            new XElement(ns + "lightingControls"),
                            new XElement(ns + "lightingType", fixture.LightingType),
                            new XElement(ns + "quantity", fixture.Quantity),
                            new XElement(ns + "quantityWithAdvControls", 0.0)
                        );
                    }
                }
            }

            return fixtureElement;
        }

        /// <summary>
        /// Returns null for a null or empty list, which callers treat as nothing to write. The
        /// index from Select becomes listPosition, so positions start at 0.
        /// </summary>
        private XElement CreateFixturesElement(bool isInterior, List<Fixture> fixtures)
        {
            XElement fixturesElement = null;

            if (fixtures != null && fixtures.Count > 0)
            {
                XNamespace ns = XmlFileHelper.DefaultNamespace;
                fixturesElement = new XElement(ns + "fixtures", fixtures.Select((fixture, index) => CreateFixtureElement(isInterior, fixture, index)));
            }

            return fixturesElement;
        }

        /// <summary>
        /// Matches any lighting type name that contains FLUOR in any case, which covers LONG_FLUOR
        /// and COMP_FLUOR.
        /// </summary>
        private bool IsFixtureFluorescent(Fixture fixture)
        {
            return fixture.LightingType.IndexOf("FLUOR", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Finds an existing exteriorUse by exact areaDescription text. Returns null when the file
        /// is not loaded or the name is empty.
        /// </summary>
        private XElement GetExteriorUseElementFromXml(string areaDescription)
        {
            if (IsXmlLoaded && !string.IsNullOrEmpty(areaDescription))
            {
                return XmlFileHelper.GetParentElementByChildValue("exteriorUse", "areaDescription", areaDescription);
            }
            return null;
        }

        /// <summary>
        /// Only CXL files get a description child, so for XML files the other parameters have no
        /// effect.
        /// </summary>
        private XElement CreateExteriorLightingSpaceElement(ExteriorType exteriorType, string areaDescription, double useQuantity, string quantityUnits)
        {
            XNamespace ns = XmlFileHelper.DefaultNamespace;
            XElement exteriorLightingSpaceElement = new XElement(ns + "exteriorLightingSpace");
            if (IsCxlFile)
            {
                exteriorLightingSpaceElement.Add(new XElement(ns + "description", new XCData(FormatExteriorTypeDescription(exteriorType, areaDescription, useQuantity, quantityUnits))));
            }
            return exteriorLightingSpaceElement;
        }

        /// <summary>
        /// Depends on BldgUseType, which LoadBuildingInfoFromXml reads, so it must run after that
        /// method. The comparison ignores case.
        /// </summary>
        private bool IsWholeBldg()
        {
            return BldgUseType.Equals(BuildingUseType.WHOLE_BLDG.ToString(), StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// The building use type read from the file, not anything about the room, chooses between a
        /// wholeBldgUse and an activityUse element for every room.
        /// </summary>
        private XElement CreateInteriorUseElement(RoomLModel roomL)
        {
            if (IsWholeBldg())
            {
                return CreateWholeBldgUseElement(roomL);
            }
            // create an activityUse element
            return CreateActivityUseElement(roomL);
        }

        /// <summary>
        /// Returns null unless a room schedule entry matches the room's schedule index. It collects
        /// the room's fixtures that are not exempt and belong to no lighting group. It reuses an
        /// existing wholeBldgUse with the same areaDescription, or builds a new office one with
        /// zero power density and load. Unlike activity uses, its fixtures element is replaced
        /// wholesale, and the element is returned even when the room has no fixtures.
        /// </summary>
        private XElement CreateWholeBldgUseElement(RoomLModel roomL)
        {
            if (roomL == null)
            {
                return null;
            }

            XElement wholeBldgUseElement = null;

            RoomSModel roomS = RoomScheduleListDb.FirstOrDefault(a => a.IxRoomS == roomL.IxRoomS);
            if (roomS != null)
            {
                // Get all of the Fixtures for the room (uses the Fixture list fetched from the Fixture table, not the Room table).
                // Group each total by the LTG_S key. Each key will represent a single Lighting Schedule type of fixture.
                IEnumerable<IGrouping<long, LtgLModel>> groupedFixtures = FixtureListDb.Where(a => a.IxRoomL == roomL.IxRoomL && a.IxLtgGroup == 0 && (a.IExempt != -1 || a.IExempt == null)).GroupBy(a => a.IxLtgS);

                List<Fixture> fixtures = null;
                // Only rows with lighting group 0 are taken, so a fixture assigned to a lighting
                // group is exported with that group's exterior use instead of with its room.
                if (groupedFixtures != null && groupedFixtures.Count() > 0)
                {
                    fixtures = new List<Fixture>();
                    foreach (IGrouping<long, LtgLModel> fixtureWithCount in groupedFixtures)
                    {
                        int ixLtgS = (int)fixtureWithCount.Key;
                        int qty    = fixtureWithCount.Count();

                        LtgSModel ltgS = FixtureScheduleListDb.FirstOrDefault(a => a.IxLtgS == ixLtgS);
                        if (ltgS != null && !ltgS.BExempt)
                        {
                            Fixture fixture = CreateFixture(ltgS);
                            if (fixture != null)
                            {
                                fixture.Quantity = qty;
                                fixtures.Add(fixture);
                            }
                        }
                    }
                }

                // The room index doubles as the element key. The room number becomes the
                // areaDescription that later lookups match on.
                var key = (int)roomL.IxRoomL;
                var wholeBldgType = WholeBldgType.WHOLE_BUILDING_OFFICE;
                var areaDescription = roomL.Number;
                // Null heights and areas become 0, and values are rounded to two places, so
                // 250.456 becomes 250.46.
                var ceilingHeight = Math.Round(roomL.CeilingHeight ?? 0, 2);
                var floorArea = Math.Round(roomL.Area ?? 0, 2);

                wholeBldgUseElement = GetWholeBldgUseElementFromXml(areaDescription);
                if (wholeBldgUseElement == null)
                {
                    var powerDensity = 0.0;
                    var listPosition = GenerateRoomPosition();
                    var internalLoad = 0.0;
                    var constructionType = ConstructionType.NON_RESIDENTIAL;

                    XNamespace ns = XmlFileHelper.DefaultNamespace;
                    // This one layout, with CDATA area text, is written for both file kinds.
                    wholeBldgUseElement = new XElement(ns + "wholeBldgUse",
                        new XElement(ns + "wholeBldgType", wholeBldgType.ToString()),
                        new XElement(ns + "key", key),
                        new XElement(ns + "areaDescription", new XCData(areaDescription)),
                        new XElement(ns + "powerDensity", powerDensity),
                        new XElement(ns + "internalLoad", internalLoad),
                        new XElement(ns + "ceilingHeight", StrFormatDouble(ceilingHeight)),
                        new XElement(ns + "listPosition", listPosition),
                        new XElement(ns + "constructionType", constructionType.ToString()),
                        new XElement(ns + "floorArea", StrFormatDouble(floorArea))
                    );
                }

                if (wholeBldgUseElement != null)
                {
                    XElement interiorLightingSpaceElement = XmlFileHelper.GetElementByParentAndName(wholeBldgUseElement, "interiorLightingSpace");
                    if (interiorLightingSpaceElement == null)
                    {
                        interiorLightingSpaceElement = CreateInteriorLightingSpaceElement(wholeBldgType, areaDescription, floorArea);
                        if (interiorLightingSpaceElement != null)
                        {
                            wholeBldgUseElement.Add(interiorLightingSpaceElement);
                        }
                    }

                    if (interiorLightingSpaceElement != null)
                    {
                        // When the room has no fixtures, fixtures is null, nothing is built, and
                        // any existing fixtures element stays as it was.
                        XElement newFixturesElement = CreateFixturesElement(true, fixtures);
                        if (newFixturesElement != null)
                        {
                            XElement fixturesElement = XmlFileHelper.GetElementByParentAndName(interiorLightingSpaceElement, "fixtures");
                            if (fixturesElement != null)
                            {
                                fixturesElement.ReplaceWith(newFixturesElement);
                            }
                            else
                            {
                                interiorLightingSpaceElement.Add(newFixturesElement);
                            }
                        }
                    }
                }
            }

            return wholeBldgUseElement;
        }

        /// <summary>
        /// Returns null when either argument is null, and an empty list when the room has no
        /// qualifying fixtures. Otherwise it returns one Fixture per schedule entry that is not
        /// exempt, with its row count as quantity. roomS is only checked for null.
        /// </summary>
        private List<Fixture> GetGroupedRoomFixtures(RoomLModel roomL, RoomSModel roomS)
        {
            if (roomL == null || roomS == null)
            {
                return null;
            }

            // Get all of the Fixtures for the room (uses the Fixture list fetched from the Fixture table, not the Room table).
            // Group each total by the LTG_S key. Each key will represent a single Lighting Schedule type of fixture.
            IEnumerable<IGrouping<long, LtgLModel>> groupedFixtures = this.FixtureListDb.Where(a => a.IxRoomL == roomL.IxRoomL && a.IxLtgGroup == 0 && (a.IExempt != -1 || a.IExempt == null)).GroupBy(a => a.IxLtgS);

            List<Fixture> fixtures = new List<Fixture>();
            if (groupedFixtures != null && groupedFixtures.Count() > 0)
            {
                fixtures = new List<Fixture>();
                foreach (IGrouping<long, LtgLModel> fixtureWithCount in groupedFixtures)
                {
                    int ixLtgS = (int)fixtureWithCount.Key;
                    int qty    = fixtureWithCount.Count();

                    LtgSModel ltgS = FixtureScheduleListDb.FirstOrDefault(a => a.IxLtgS == ixLtgS);
                    if (ltgS != null && !ltgS.BExempt)
                    {
                        Fixture fixture = CreateFixture(ltgS);
                        if (fixture != null)
                        {
                            fixture.Quantity = qty;
                            fixtures.Add(fixture);
                        }
                    }
                }
            }

            return fixtures;
        }

        /// <summary>
        /// Returns null when the room has no schedule entry or no qualifying fixtures, so such
        /// rooms are skipped rather than written empty. The activity type comes from a Jaccard
        /// match on the schedule description and drives power density, internal load and the space
        /// description. An existing activityUse with the same areaDescription is reused and its
        /// fixtures are merged; otherwise a new one is built in CXL or XML layout.
        /// </summary>
        private XElement CreateActivityUseElement(RoomLModel roomL)
        {
            if (roomL == null)
            {
                return null;
            }

            // Get the RoomS info for the current room. This contains the Description.
            RoomSModel roomS = RoomScheduleListDb.FirstOrDefault(a => a.IxRoomS == roomL.IxRoomS);
            if (roomS != null)
            {
                var fixtures = this.GetGroupedRoomFixtures(roomL, roomS);
                if (fixtures == null || fixtures.Count == 0) return null;

                double floorArea = Math.Round(roomL.Area ?? 0, 2);
                string areaDescription = roomL.Number;

                // Find the 'closest' matching enum type from the description.
                var activityType = FindClosestActivityTypeMatchJaccard(roomS.Description);

                XElement activityUseElement = GetActivityUseElementFromXml(areaDescription);
                if (activityUseElement == null)
                {
                    // Key and list position are set only for new elements, and the key is the room
                    // index cast to int.
                    var key             = (int)roomL.IxRoomL;
                    var ceilingHeight   = Math.Round(roomL.CeilingHeight ?? 0, 2);
                    var activityDesc    = areaDescription;
                    var powerDensity    = 0.0;
                    // TryGetValue resets powerDensity to 0.0 when the activity type is not in the
                    // table.
                    InteriorPowerDensityLookup.TryGetValue(activityType, out powerDensity);
                    var listPosition    = GenerateRoomPosition();
                    var internalLoad    = 0.0;
                    InternalLoadLookup.TryGetValue(activityType, out internalLoad);
                    var constructionType = ConstructionType.NON_RESIDENTIAL;

                    XNamespace ns = XmlFileHelper.DefaultNamespace;
                    if (IsCxlFile)
                    {
                        activityUseElement = new XElement(ns + "activityUse",
                            new XElement(ns + "key", key),
                            new XElement(ns + "activityType", activityType.ToString()),
                            new XElement(ns + "activityDescription", new XCData(activityDesc)),
                            new XElement(ns + "areaDescription", new XCData(areaDescription)),
                            new XElement(ns + "powerDensity", powerDensity),
                            new XElement(ns + "ceilingHeight", StrFormatDouble(ceilingHeight)),
                            new XElement(ns + "internalLoad", internalLoad),
                            new XElement(ns + "listPosition", listPosition),
                            new XElement(ns + "constructionType", constructionType.ToString()),
                            new XElement(ns + "floorArea", StrFormatDouble(floorArea))
                        );
                    }
                    else
                    {
                        // bldgUseKey ties the new activity to the first wholeBldgUse key read from
                        // the file. LoadBuildingInfoFromXml makes sure at least one exists before
                        // any room is exported.
                        activityUseElement = new XElement(ns + "activityUse",
                            new XElement(ns + "areaDescription", areaDescription),
                            new XElement(ns + "constructionType", constructionType.ToString()),
                            new XElement(ns + "floorArea", StrFormatDouble(floorArea)),
                            new XElement(ns + "internalLoad", internalLoad),
                            new XElement(ns + "powerDensity", powerDensity),
                            new XElement(ns + "activityType", activityType.ToString()),
                            new XElement(ns + "bldgUseKey", WholeBldgUses.FirstOrDefault().Key)
                        );
                    }
                }

                if (activityUseElement != null)
                {
                    var interiorLightingSpaceElement = XmlFileHelper.GetElementByParentAndName(activityUseElement, "interiorLightingSpace");
                    if (interiorLightingSpaceElement == null)
                    {
                        // Built from the matched activity type, the room number and the rounded
                        // floor area.
                        interiorLightingSpaceElement = CreateInteriorLightingSpaceElement(activityType, areaDescription, floorArea);
                        activityUseElement.Add(interiorLightingSpaceElement);
                    }

                    if (interiorLightingSpaceElement != null)
                    {
                        var existingFixturesElement = XmlFileHelper.GetElementByParentAndName(interiorLightingSpaceElement, "fixtures");
                        if (existingFixturesElement == null)
                        {
                            // With no fixtures element yet, the whole list is written with
                            // positions counted from 0.
                            var newFixturesElement = CreateFixturesElement(true, fixtures);
                            if (newFixturesElement != null)
                            {
                                interiorLightingSpaceElement.Add(newFixturesElement);
                            }
                        }
                        else
                        {
                            // Existing fixtures are merged, as for exterior uses. A match on
                            // typeOfFixture (CXL) or fixtureType (XML) text against LF_KEY,
                            // ignoring case, replaces the old element, and anything else is
                            // appended with list position 0.
                            foreach (var fixture in fixtures)
                            {
                                XElement newFixtureElement = CreateFixtureElement(true, fixture, 0);
                                if (newFixtureElement != null)
                                {
                                    var existingFixtureElements = existingFixturesElement.Elements();
                                    var xExistingFixtureElement = existingFixtureElements.FirstOrDefault(e =>
                                    {
                                        var fixtureTypeElement = XmlFileHelper.GetElementByParentAndName(e, IsCxlFile ? "typeOfFixture" : "fixtureType");
                                        return fixtureTypeElement != null && fixtureTypeElement.Value.Equals(fixture.TypeOfFixture, StringComparison.OrdinalIgnoreCase);
                                    });
                                    if (xExistingFixtureElement != null)
                                    {
                                        xExistingFixtureElement.ReplaceWith(newFixtureElement);
                                    }
                                    else
                                    {
                                        existingFixturesElement.Add(newFixtureElement);
                                    }
                                }
                            }
                        }
                    }
                }

                return activityUseElement;
            }

            return null;
        }

        /// <summary>
        /// Returns null for a null or empty description. CXL spaces get a CDATA description,
        /// ALLOWANCE_NONE and zero rcr values, and add the alteration fields only for alteration
        /// projects. XML spaces always carry the alteration fields, set to 0.0, in a fixed order.
        /// </summary>
        private XElement CreateInteriorLightingSpaceElement(string description)
        {
            XElement element = null;

            XNamespace ns = XmlFileHelper.DefaultNamespace;
            if (!string.IsNullOrEmpty(description))
            {
                double allowanceFloorArea = 0.0;
                double rcrPerimeter = 0.0;
                double rcrFloorToWorkplaneHeight = 0.0;
                double rcrWorkplaneToLuminaireHeight = 0.0;

                if (IsCxlFile)
                {
                    element = new XElement(ns + "interiorLightingSpace",
                        new XElement(ns + "description", new XCData(description)),
                        new XElement(ns + "allowanceType", AllowanceType.ALLOWANCE_NONE.ToString()),
                        new XElement(ns + "allowanceFloorArea", allowanceFloorArea),
                        new XElement(ns + "rcrPerimeter", rcrPerimeter),
                        new XElement(ns + "rcrFloorToWorkplaneHeight", rcrFloorToWorkplaneHeight),
                        new XElement(ns + "rcrWorkplaneToLuminaireHeight", rcrWorkplaneToLuminaireHeight)
                    );

                    // IsAlteration compares the ProjectType read from the file, so
                    // LoadBuildingInfoFromXml must have run first.
                    if (IsAlteration)
                    {
                        element.Add(
                            new XElement(ns + "altExemptType", "EXEMPT_NOT_SET"),
                            new XElement(ns + "preAltNumberFixtures", 0),
                            new XElement(ns + "numFixturesAlteredOrAdded", 0),
                            new XElement(ns + "preAltTotalWattage", 0.0),
                            new XElement(ns + "postAltTotalWattage", 0.0)
                        );
                    }
                }
                else
                {
                    element = new XElement(ns + "interiorLightingSpace",
                        new XElement(ns + "allowanceFloorArea", allowanceFloorArea),
                        new XElement(ns + "description", description),
                        new XElement(ns + "numFixturesAlteredOrAdded", 0.0),
                        new XElement(ns + "postAltTotalWattage", 0.0),
                        new XElement(ns + "preAltNumberFixtures", 0.0),
                        new XElement(ns + "preAltTotalWattage", 0.0),
                        new XElement(ns + "rcrFloorToWorkplaneHeight", rcrFloorToWorkplaneHeight),
                        new XElement(ns + "rcrPerimeter", rcrPerimeter),
                        new XElement(ns + "rcrWorkplaneToLuminaireHeight", rcrWorkplaneToLuminaireHeight)
                    );
                }
            }

            return element;
        }

        /// <summary>
        /// Overload for whole building uses. The area unit in the description is fixed to sq.ft.
        /// </summary>
        private XElement CreateInteriorLightingSpaceElement(WholeBldgType wholeBldgType, string areaDescription, double floorArea)
        {
            return CreateInteriorLightingSpaceElement(CreateInteriorLightingSpaceDescription(areaDescription, wholeBldgType, floorArea, "sq.ft."));
        }

        /// <summary>
        /// Overload for activity uses, with the same fixed unit.
        /// </summary>
        private XElement CreateInteriorLightingSpaceElement(ActivityType activityType, string areaDescription, double floorArea)
        {
            return CreateInteriorLightingSpaceElement(CreateInteriorLightingSpaceDescription(areaDescription, activityType, floorArea, "sq.ft."));
        }

        /// <summary>
        /// Formats the text as area, then type, quantity and unit in parentheses. For example, room
        /// 101 with 250.5 gives 101 (D, 250.50 sq.ft.), where D is the type's description text.
        /// </summary>
        private string CreateInteriorLightingSpaceDescription(string areaDescription, WholeBldgType wholeBldgType, double dArea, string unitType)
        {
            string bldgTypeStr = wholeBldgType.GetDescription();
            return string.Format("{0} ({1}, {2} {3})", areaDescription, bldgTypeStr, StrFormatDouble(dArea), unitType);
        }

        /// <summary>
        /// Same format for activity types, taking the description text of the activity enum.
        /// </summary>
        private string CreateInteriorLightingSpaceDescription(string areaDescription, ActivityType activityType, double dArea, string unitType)
        {
            string actTypeStr = activityType.GetDescription();
            return string.Format("{0} ({1}, {2} {3})", areaDescription, actTypeStr, StrFormatDouble(dArea), unitType);
        }

        /// <summary>
        /// Shorter form with no type. For example, Lot with 1200 and ft2 gives Lot (1200 ft2).
        /// </summary>
        private string CreateExteriorLightingSpaceDescription(string areaDescription, double dArea, string unitType)
        {
            return string.Format("{0} ({1} {2})", areaDescription, StrFormatDouble(dArea), unitType);
        }

        /// <summary>
        /// The area is floored to a whole number, not rounded, so Canopy with 120.7 ft2 gives
        /// Canopy (Special feature area, 120 ft2). Without an area description, the exterior type
        /// name leads instead.
        /// </summary>
        private string FormatExteriorTypeDescription(ExteriorType exteriorType, string areaDescription, double area, string unitDesc)
        {
            var str = "";
            var strArea = ((int)Math.Floor(area)).ToString();
            var strDescription = ExteriorTypeDescLookup[exteriorType];
            if (string.IsNullOrEmpty(areaDescription))
            {
                str = string.Format("{0} ({1} {2})", strDescription, strArea, unitDesc);
            }
            else
            {
                str = string.Format("{0} ({1}, {2} {3})", areaDescription, strDescription, strArea, unitDesc);
            }
            return str;
        }

        /// <summary>
        /// Rebuilds the schedule, fixture and lighting group lists from three tables, reading each
        /// with First and then Next until the cursor ends. The lists are recreated empty first, so
        /// a database that is not ready, or an empty table, leaves them empty rather than null.
        /// Must run before LoadRoomsFromDb and before any Create method that reads FixtureListDb.
        /// </summary>
        private void LoadFixturesFromDb()
        {
            StepDescription = "loading fixtures from database";

            FixtureListDb         = new List<LtgLModel>();
            FixtureScheduleListDb = new List<LtgSModel>();
            LightingGroupListDb   = new List<LtgGroupModel>();

            if (IsDbReady)
            {
                tblLtgS tblLightingSchedule = new tblLtgS(DbElec);
                if (tblLightingSchedule.First())
                {
                    do
                    {
                        // Each row becomes its own model. Duplicate schedule indexes are kept, and
                        // later lookups with FirstOrDefault take the first one.
                        LtgSModel fixtureSchedule = new LtgSModel(tblLightingSchedule);
                        FixtureScheduleListDb.Add(fixtureSchedule);

                    } while (tblLightingSchedule.Next());
                }
                tblLtgL tblLighting = new tblLtgL(DbElec);
                if (tblLighting.First())
                {
                    do
                    {
                        // Each fixture row stays separate, because quantities are later computed
                        // by counting these rows per schedule entry.
                        LtgLModel fixture = new LtgLModel(tblLighting);
                        FixtureListDb.Add(fixture);

                    } while (tblLighting.Next());
                }
                tblLtgGroup tblLtgGroup = new tblLtgGroup(DbElec);
                if (tblLtgGroup.First())
                {
                    do
                    {
                        LtgGroupModel ltgGroup = new LtgGroupModel(tblLtgGroup);
                        LightingGroupListDb.Add(ltgGroup);
                    } while (tblLtgGroup.Next());
                }
            }
        }

        #endregion

    }
}
