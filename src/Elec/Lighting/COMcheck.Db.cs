/*
 * Copies the fixture, room and lighting-group tables of the open database into interior and
 * exterior use elements of the loaded XML document, then saves it. Export picks ExportToCxl or
 * ExportToXml by file type. Each path reads building info from the document and loads fixtures
 * before rooms. It then builds a wholeBldgUse or activityUse element for every room and an
 * exteriorUse element for every lighting group, and upserts each one by its areaDescription.
 * Fixture instances are grouped by schedule key, so each type becomes one fixture entry with a
 * count. Elements already in the document are reused and their fixtures merged or replaced, and
 * RoomPosition numbers the new ones. Lookup tables at the end supply descriptions, units, power
 * densities and loads.
 */
#region Namespaces

using DorleRa.DB.Electrical;
using DorleRa.Utilities;
using Jet64Lib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

#endregion

namespace DorleRa.Elec.Lighting
{
    partial class COMcheck : IDisposable
    {
        #region Methods

        /// <summary>
        /// Prefers SShortDescription and falls back to SDescription when the short text is null,
        /// empty or whitespace; the fallback is returned as stored, even if it is empty.
        /// </summary>
        private string GetFixtureDescription(LtgSModel infoLtgS)
        {
            if (string.IsNullOrWhiteSpace(infoLtgS.SShortDescription))
            {
                return infoLtgS.SDescription;
            }
            return infoLtgS.SShortDescription;
        }

        /// <summary>
        /// Counts instances across every room that use this schedule entry; LoadFixturesFromDb must
        /// have run, or FixtureListDb is null.
        /// </summary>
        private int GetFixtureQuantityByType(LtgSModel infoLtgS)
        {
            return FixtureListDb.Count(a => a.IxLtgS == infoLtgS.IxLtgS);

        }

        /// <summary>
        /// Same count limited to one room: three instances of a type, two of them with IxRoomL 5,
        /// give 2 for room 5.
        /// </summary>
        private int GetFixtureQuantityByTypeAndRoom(LtgSModel infoLtgS, int ixRoomL)
        {
            return FixtureListDb.Count(a => a.IxLtgS == infoLtgS.IxLtgS && a.IxRoomL == ixRoomL);
        }

        /// <summary>
        /// Adds the lamp counts of the three slots, treating missing second and third counts as
        /// zero: 2, null and 1 give 3.
        /// </summary>
        private int GetNumLampsFromLtgS(LtgSModel infoLtgS)
        {
            int count = Convert.ToInt32(infoLtgS.NO_LAMP1);
            count += Convert.ToInt32(infoLtgS.NO_LAMP2.GetValueOrDefault());
            count += Convert.ToInt32(infoLtgS.NO_LAMP3.GetValueOrDefault());
            return count;
        }

        /// <summary>
        /// Adds the fixture's own wattage and its lamp wattage; CreateFixture reports only the
        /// fixture part.
        /// </summary>
        private double GetTotalWattsFromLtgS(LtgSModel infoLtgS)
        {
            double watts = GetFixtureWattsFromLtgS(infoLtgS);
            watts += GetLampWattsFromLtgS(infoLtgS);
            return watts;
        }

        /// <summary>
        /// Multiplies each slot's lamp count by its wattage and adds the slots. Slots 2 and 3
        /// contribute zero when a value is missing, so two 32 W lamps plus one 15 W lamp give 64 +
        /// 15 = 79.
        /// </summary>
        private double GetLampWattsFromLtgS(LtgSModel infoLtgS)
        {
            int lamp1Qty = Convert.ToInt32(infoLtgS.NO_LAMP1);
            double lamp1Watts = infoLtgS.WATTS_LAMP1 * lamp1Qty;
            int lamp2Qty = Convert.ToInt32(infoLtgS.NO_LAMP2.GetValueOrDefault());
            double lamp2Watts = infoLtgS.WATTS_LAMP2.GetValueOrDefault() * lamp2Qty;
            int lamp3Qty = Convert.ToInt32(infoLtgS.NO_LAMP3.GetValueOrDefault());
            double lamp3Watts = infoLtgS.WATTS_LAMP3.GetValueOrDefault() * lamp3Qty;
            return lamp1Watts + lamp2Watts + lamp3Watts;
        }

        /// <summary>
        /// Uses the stored DEnergyWatts unless it is null or zero. In that case it sums the three
        /// KVA values and multiplies by 1000, so KVA1 0.05 with no other values gives 50.
        /// </summary>
        private double GetFixtureWattsFromLtgS(LtgSModel infoLtgS)
        {
            double deWatts = infoLtgS.DEnergyWattsOrDefault;
            if (infoLtgS.DEnergyWatts == null || infoLtgS.DEnergyWatts == 0)
            {
                deWatts = (infoLtgS.KVA1 + infoLtgS.KVA2OrDefault + infoLtgS.KVA3OrDefault) * 1000;
            }
            return deWatts;
        }

        /// <summary>
        /// Reads only the first ballast and replaces spaces with underscores, so "T8 ELECTRONIC"
        /// becomes "T8_ELECTRONIC"; null or empty is returned unchanged.
        /// </summary>
        private string GetBallastFromLtgS(LtgSModel infoLtgS)
        {
            string ballast = infoLtgS.BALLAST1;
            if (!string.IsNullOrEmpty(ballast))
            {
                ballast = ballast.Replace(" ", "_");
            }
            return ballast;
        }

        /// <summary>
        /// Parses each activityUse key under /lighting/activityUses and returns the largest; a key
        /// that is not a number counts as 0.
        /// </summary>
        private int GetHighestActivityUseKeyValue()
        {
            var keyElements = XmlFileHelper.GetElementsByXPath("/lighting/activityUses/activityUse/key");
            int parsed = 0;
            return keyElements.Select(element => int.TryParse(element.Value, out parsed) ? parsed : 0).Max();
        }

        /// <summary>
        /// Post-increment: returns the current value and then advances it, so successive calls give
        /// 0, 1, 2. Interior and exterior elements draw from the same sequence.
        /// </summary>
        private int GenerateRoomPosition()
        {
            int position = RoomPosition;
            RoomPosition++;
            return position;
        }

        /// <summary>
        /// Counts the input as one more entry alongside every ActivityType description. An input of
        /// 5 characters and two descriptions of 10 and 15 would give (5 + 10 + 15) / 3 = 10.
        /// </summary>
        private double GetAverageActivityTypeDescriptionLength(string input)
        {
            var total_length = input.Length;
            var count = 1;
            foreach (ActivityType activityType in Enum.GetValues(typeof(ActivityType)))
            {
                var desc = activityType.GetDescription();
                total_length += desc.Length;
                count++;
            }
            return (double)total_length / count;
        }

        /// <summary>
        /// Edit-distance matcher. Each type scores the smaller of its distance to the description
        /// and its distance to the enum name with ACTIVITY_ removed and underscores turned into
        /// spaces. A score counts only if it is below 70% of the average length, and each win
        /// lowers that bar. With an average of 10 the first winner needs a distance under 7; if
        /// nothing qualifies, the result is ACTIVITY_COMMON_OFFICE_ENCLOSED.
        /// </summary>
        private ActivityType FindClosestActivityTypeMatch(string input)
        {
            var avg_length = GetAverageActivityTypeDescriptionLength(input);
            var best_distance = avg_length * 0.7;
            var bestMatch = ActivityType.ACTIVITY_COMMON_OFFICE_ENCLOSED;
            foreach (ActivityType activityType in Enum.GetValues(typeof(ActivityType)))
            {
                var desc = activityType.GetDescription();
                var distance = DMUtil.LevenshteinDistance(input, desc);
                var activity_type = activityType.ToString().Replace("ACTIVITY_", "").Replace('_', ' ');
                var dist = DMUtil.LevenshteinDistance(input, activity_type);
                var min_distance = Math.Min(distance, dist); // Find min
                // Strict comparison, so on a tie the type enumerated first keeps the match.
                if (min_distance < best_distance)
                {
                    best_distance = min_distance;
                    bestMatch = activityType;
                }
            }
            return bestMatch;
        }

        /// <summary>
        /// Replaces punctuation with spaces and lowercases the text for best matching with Jaccard
        /// </summary>
        private static string PreprocessForJaccard(string text)
        {
            // Each listed mark becomes one space and the result is lower-cased, so
            // "Office/Open-Plan (A)" becomes "office open plan  a ".
            return text
                .Replace("/", " ")
                .Replace("-", " ")
                .Replace(":", " ")
                .Replace("_", " ")
                .Replace("(", " ")
                .Replace(")", " ")
                .ToLowerInvariant();
        }

        /// <summary>
        /// The matcher used for rooms. Each type scores the higher of two DMUtil Jaccard values:
        /// the cleaned input against the cleaned description, and the input as given against the
        /// enum name with ACTIVITY_ dropped and underscores turned into spaces. A score must exceed
        /// both the minimum and the best so far; if none does, the result is
        /// ACTIVITY_COMMON_OFFICE_ENCLOSED.
        /// </summary>
        private ActivityType FindClosestActivityTypeMatchJaccard(string input)
        {
            var best_similarity = 0.0;
            var bestMatch = ActivityType.ACTIVITY_COMMON_OFFICE_ENCLOSED;
            // "Lobby", at 5 characters, needs a score above 0.15, while "Open Office Area", at 16,
            // needs one above 0.3.
            var min_similarity = (input.Length < 10) ? 0.15 : 0.3; // Shortened to account for small sentences
            var precleaned_input = PreprocessForJaccard(input);
            foreach (ActivityType activityType in Enum.GetValues(typeof(ActivityType)))
            {
                // Compare pre-cleaned input with pre-cleaned description
                var description = activityType.GetDescription();
                var similarity1 = DMUtil.CalculateTrueJaccardSimilarity(precleaned_input,
                    PreprocessForJaccard(description));
                var activity_type = activityType.ToString().Replace("ACTIVITY_", "").Replace('_', ' ');
                var similarity2 = DMUtil.CalculateTrueJaccardSimilarity(input, activity_type);
                // compare
                var similarity = Math.Max(similarity1, similarity2);
                // Strict comparison, so among equal scores the type enumerated first wins.
                if (similarity > min_similarity && similarity > best_similarity)
                {
                    best_similarity = similarity;
                    bestMatch = activityType;
                }
            }
            return bestMatch;
        }

        /// <summary>
        /// Returns null when the document is not loaded, and otherwise the distinct non-empty
        /// areaDescription values of activityUse elements in document order. A caller can therefore
        /// tell "not loaded" apart from "no rooms".
        /// </summary>
        private List<string> GetRoomNamesFromXml()
        {
            List<string> roomNames = null;
            if (XmlFileHelper.IsLoaded)
            {
                roomNames = new List<string>();
                foreach (var activityUseElement in XmlFileHelper.GetElements("activityUse"))
                {
                    var roomName = XmlFileHelper.GetElementValueByName(activityUseElement, "areaDescription");
                    if (!string.IsNullOrEmpty(roomName) && !roomNames.Contains(roomName))
                    {
                        roomNames.Add(roomName);
                    }
                }
            }
            return roomNames;
        }

        /// <summary>
        /// Finds the wholeBldgUse whose areaDescription child equals the room name; returns null
        /// when no document is loaded or the name is empty.
        /// </summary>
        private System.Xml.Linq.XElement GetWholeBldgUseElementFromXml(string roomName)
        {
            if (IsXmlLoaded && !string.IsNullOrEmpty(roomName))
            {
                return XmlFileHelper.GetParentElementByChildValue("wholeBldgUse", "areaDescription", roomName);
            }
            return null;
        }

        private System.Xml.Linq.XElement GetActivityUseElementFromXml(string roomName)
        {
            if (IsXmlLoaded && !string.IsNullOrEmpty(roomName))
            {
                return XmlFileHelper.GetParentElementByChildValue("activityUse", "areaDescription", roomName);
            }
            return null;
        }

        /// <summary>
        /// Must run after LoadFixturesFromDb, because it reads FixtureListDb to decide whether a
        /// placeholder room is needed. Both lists are replaced even when the database is not ready,
        /// so later queries see empty lists rather than null.
        /// </summary>
        private void LoadRoomsFromDb()
        {
            StepDescription = "loading rooms from database";
            RoomListDb = new List<RoomLModel>();
            RoomScheduleListDb = new List<RoomSModel>();
            if (IsDbReady)
            {
                // Load room schedule table
                var tbl_room_s = new DB.Electrical.tblRoomS(DbElec);
                // First returns false on an empty table, and the do/while reads the current row
                // before Next advances it.
                if (tbl_room_s.First())
                {
                    do
                    {
                        var roomModel = new DB.Electrical.RoomSModel(tbl_room_s);
                        RoomScheduleListDb.Add(roomModel);
                    }
                    while (tbl_room_s.Next());
                    // Appends a schedule entry with index 0 named NoRoomSpecifiedStr, but only
                    // when the schedule table has at least one row.
                    RoomScheduleListDb.Add(new RoomSModel(0, NoRoomSpecifiedStr));
                }
                // Load default room L, where IxRoomL = 0
                if (FixtureListDb.Any(a => a.IxRoomL == 0))
                {
                    RoomListDb.Add(new RoomLModel(0, 0, NoRoomSpecifiedStr));
                }
                // Load rooms from database
                var tbl_room_l = new DB.Electrical.tblRoomL(DbElec);
                if (tbl_room_l.First())
                {
                    do
                    {
                        var roomModel = new DB.Electrical.RoomLModel(tbl_room_l);
                        RoomListDb.Add(roomModel);
                    }
                    while (tbl_room_l.Next());
                }
            }
        }

        /// <summary>
        /// All three lists are replaced up front, so when the database is not ready they are empty
        /// rather than null.
        /// </summary>
        private void LoadFixturesFromDb()
        {
            StepDescription = "loading fixtures from database";
            FixtureListDb = new List<LtgLModel>();
            FixtureScheduleListDb = new List<LtgSModel>();
            LightingGroupListDb = new List<LtgGroupModel>();
            if (IsDbReady)
            {
                // Load fixture schedule table
                var tbl_ltg_s = new DB.Electrical.tblLtgS(DbElec);
                if (tbl_ltg_s.First())
                {
                    do
                    {
                        var fixtureScheduleModel = new DB.Electrical.LtgSModel(tbl_ltg_s);
                        FixtureScheduleListDb.Add(fixtureScheduleModel);
                    }
                    while (tbl_ltg_s.Next());
                }
                // Load fixtures from database
                var tbl_ltg_l = new DB.Electrical.tblLtgL(DbElec);
                // Every fixture instance is loaded, including exempt ones and those in lighting
                // groups; the element builders filter them later.
                if (tbl_ltg_l.First())
                {
                    do
                    {
                        var fixtureModel = new DB.Electrical.LtgLModel(tbl_ltg_l);
                        FixtureListDb.Add(fixtureModel);
                    }
                    while (tbl_ltg_l.Next());
                }
                // Load lighting groups from database
                var tbl_ltg_group = new DB.Electrical.tblLtgGroup(DbElec);
                if (tbl_ltg_group.First())
                {
                    do
                    {
                        var groupModel = new DB.Electrical.LtgGroupModel(tbl_ltg_group);
                        LightingGroupListDb.Add(groupModel);
                    }
                    while (tbl_ltg_group.Next());
                }
            }
        }

        #endregion

        #region Export
        /// <summary>
        /// Exports lighting data to the COMcheck file
        /// </summary>
        private bool Export()
        {
            // An error stored by the constructor or an earlier step stops the export before the
            // document is touched.
            if (HasError)
            {
                return false;
            }
            return IsCxlFile ? ExportToCxl() : ExportToXml();
        }

        /// <summary>
        /// Reads building info, loads fixtures and then rooms, and upserts one interior element per
        /// room. Exterior groups follow once the zone type is in place. The file is saved only if
        /// some element changed; the method returns false when building info is missing or nothing
        /// changed, and otherwise returns Save's result.
        /// </summary>
        private bool ExportToXml()
        {
            bool saveRequired = false;
            if (LoadBuildingInfoFromXml())
            {
                LoadFixturesFromDb();
                LoadRoomsFromDb();
                // Each room is handled on its own; a room whose builder returns null, such as one
                // with no fixtures, is skipped without stopping the loop.
                if (RoomListDb != null)
                {
                    foreach (var roomL in RoomListDb)
                    {
                        StepDescription = " creating interior element " + roomL.Number;
                        var newInteriorUseElement = CreateInteriorUseElement(roomL);
                        if (newInteriorUseElement != null)
                        {
                            StepDescription = "inserting interior element " + roomL.Number;
                            if (UpsertInteriorUseElement(newInteriorUseElement))
                            {
                                saveRequired = true;
                            }
                        }
                    }
                }
                // Exterior groups are written only after SetExteriorLightingZoneType succeeds,
                // which requires a lighting element in the document.
                if (LightingGroupListDb != null && LightingGroupListDb.Count > 0)
                {
                    if (SetExteriorLightingZoneType())
                    {
                        foreach (var exteriorGroupL in LightingGroupListDb)
                        {
                            StepDescription = "creating exterior element " + exteriorGroupL.Name;
                            var newExteriorUseElement = CreateExteriorUseElement(exteriorGroupL);
                            if (newExteriorUseElement != null)
                            {
                                StepDescription = "updating exterior element " + exteriorGroupL.Name;
                                if (UpsertExteriorUseElement(newExteriorUseElement))
                                {
                                    saveRequired = true;
                                }
                            }
                        }
                    }
                }
                // Saving only when something changed leaves an unchanged file untouched on disk.
                if (saveRequired)
                {
                    StepDescription = "saving the file";
                    return XmlFileHelper.Save();
                }
            }
            return saveRequired;
        }

        /// <summary>
        /// Ensures the lighting element carries a usable exterior zone type. When no value was
        /// read, it adds EXT_ZONE_OTHER; an EXT_ZONE_UNSPECIFIED value is overwritten with
        /// EXT_ZONE_OTHER, and any other value is kept. Returns false only when the lighting
        /// element is missing.
        /// </summary>
        private bool SetExteriorLightingZoneType()
        {
            var lightingElement = XmlFileHelper.GetElementByName("lighting");
            if (lightingElement == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(ExteriorLightingZoneTypeValue))
            {
                System.Xml.Linq.XElement zoneTypeElement = null;
                if (lightingElement != null)
                {
                    if (IsCxlFile)
                    {
                        // The CXL form stores both the zone type name and its numeric value.
                        zoneTypeElement = new System.Xml.Linq.XElement("exteriorLightingZoneType",
                                                                       ExteriorLightingZoneType.EXT_ZONE_OTHER.ToString());
                        var zoneElement = new System.Xml.Linq.XElement("exteriorLightingZone", (int)ExteriorLightingZoneType.EXT_ZONE_OTHER);
                        lightingElement.Add(zoneTypeElement);
                        lightingElement.Add(zoneElement);
                    }
                    else
                    {
                        // The XML form stores only the name, in the document's namespace through
                        // NsWrapper.
                        zoneTypeElement = new System.Xml.Linq.XElement(NsWrapper("exteriorLightingZoneType"),
                                                                 ExteriorLightingZoneType.EXT_ZONE_OTHER.ToString());
                        lightingElement.Add(zoneTypeElement);
                    }
                    return zoneTypeElement != null;
                }
            }
            else
            {
                // Compared against the enum name, so the value must match it exactly.
                if (ExteriorLightingZoneTypeValue == ExteriorLightingZoneType.EXT_ZONE_UNSPECIFIED.ToString())
                {
                    if (IsCxlFile)
                    {
                        XmlFileHelper.SetElementByName("exteriorLightingZone", (int)ExteriorLightingZoneType.EXT_ZONE_OTHER);
                        XmlFileHelper.SetElementByName("exteriorLightingZoneType",
                            ExteriorLightingZoneType.EXT_ZONE_OTHER.ToString());
                    }
                    else
                    {
                        XmlFileHelper.SetElementByName("exteriorLightingZoneType",
                            ExteriorLightingZoneType.EXT_ZONE_OTHER.ToString());
                    }
                    return true;
                }
                // Any other existing zone type is left as the user set it and still counts as
                // success.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same flow as ExportToXml, but RoomPosition restarts at 0 so new keys and list positions
        /// are numbered from zero. The zone type is forced to EXT_ZONE_OTHER whenever lighting
        /// groups exist. Returns false when nothing was saved.
        /// </summary>
        private bool ExportToCxl()
        {
            bool saveRequired = false;
            RoomPosition = 0;
            if (LoadBuildingInfoFromXml())
            {
                LoadFixturesFromDb();
                LoadRoomsFromDb();
                if (RoomListDb != null)
                {
                    foreach (var roomL in RoomListDb)
                    {
                        StepDescription = "creating interior element " + roomL.Number;
                        var newInteriorUseElement = CreateInteriorUseElement(roomL);
                        if (newInteriorUseElement != null)
                        {
                            StepDescription = "inserting interior element " + roomL.Number;
                            if (UpsertInteriorUseElement(newInteriorUseElement))
                            {
                                saveRequired = true;
                            }
                        }
                    }
                }
                if (LightingGroupListDb != null && LightingGroupListDb.Count > 0)
                {
                    // Written before any group so that the exterior elements added below share
                    // that zone.
                    XmlFileHelper.SetElementByName("exteriorLightingZone", (int)ExteriorLightingZoneType.EXT_ZONE_OTHER);
                    XmlFileHelper.SetElementByName("exteriorLightingZoneType",
                                                   ExteriorLightingZoneType.EXT_ZONE_OTHER.ToString());
                    foreach (var exteriorGrpL in LightingGroupListDb)
                    {
                        StepDescription = "creating exterior element " + exteriorGrpL.Name;
                        var newExteriorUseElement = CreateExteriorUseElement(exteriorGrpL);
                        if (newExteriorUseElement != null)
                        {
                            StepDescription = "updating exterior element " + exteriorGrpL.Name;
                            if (UpsertExteriorUseElement(newExteriorUseElement))
                            {
                                saveRequired = true;
                            }
                        }
                    }
                }
                if (saveRequired)
                {
                    StepDescription = "saving the file";
                    return XmlFileHelper.Save();
                }
            }
            return false;
        }

        /// <summary>
        /// Reads projectType, bldgUseType, the control code and every wholeBldgUse into
        /// WholeBldgUses. Succeeds only when at least one building area exists; otherwise it sets
        /// an error that UpdateWeb shows. IsWholeBldg and CreateActivityUseElement depend on the
        /// values read here.
        /// </summary>
        private bool LoadBuildingInfoFromXml()
        {
            StepDescription = " loading building information";
            bool ok = false;
            if (IsXmlLoaded)
            {
                var projectTypeElement = XmlFileHelper.GetElementByName("projectType");
                if (projectTypeElement != null)
                {
                    ProjectType = projectTypeElement.Value;
                }

                var bldgUseTypeElement = XmlFileHelper.GetElementByName("bldgUseType");
                if (bldgUseTypeElement != null)
                {
                    BldgUseType = bldgUseTypeElement.Value;
                }

                // A namespace-prefixed XPath, unlike the name lookups above.
                var controlCodeElement = XmlFileHelper.GetElementByXPath("//ns:control/ns:code");
                if (controlCodeElement != null)
                {
                    ControlCode = controlCodeElement.Value;
                }

                WholeBldgUses = new Dictionary<string, string>();
                foreach (var wholeBldgUseElement in XmlFileHelper.GetElementsByXPath("//ns:wholeBldgUses/ns:wholeBldgUse"))
                {
                    var wbKey = XmlFileHelper.GetElementValueByName(wholeBldgUseElement, "key");
                    var wbAreaDesc = XmlFileHelper.GetElementValueByName(wholeBldgUseElement, "areaDescription");
                    // Dictionary.Add throws on a repeated key, so two building areas with the same
                    // key abort the export through UpdateWeb's catch.
                    WholeBldgUses.Add(wbKey, wbAreaDesc);
                }

                if (WholeBldgUses.Count > 0)
                {
                    ok = true;
                }
                else
                {
                    SetError("No building areas were found in the COMcheck file." +
                                                 " Please create at least one building area using the COMcheck web tool, then" +
                                                 " reattempt the update in DorleRa.");
                    ok = false;
                }

                // Read even when no building area was found; SetExteriorLightingZoneType compares
                // against this value.
                var exteriorLightingZoneTypeElement = XmlFileHelper.GetElementByXPath("//ns:lighting/ns:exteriorLightingZoneType");
                if (exteriorLightingZoneTypeElement != null)
                {
                    ExteriorLightingZoneTypeValue = exteriorLightingZoneTypeElement.Value;
                }
            }
            return ok;
        }

        /// <summary>
        /// Keeps the text before the first parenthesis, trimmed, so "Parking (Special feature area,
        /// 1200 ft2)" gives "Parking". Text with no parenthesis is trimmed whole, and null or empty
        /// gives an empty string.
        /// </summary>
        private string GetExteriorLightingSpaceDescription(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            int openParenthesis = input.IndexOf('(');
            if (openParenthesis == -1)
            {
                return input.Trim();
            }
            return input.Substring(0, openParenthesis).Trim();
        }

        /// <summary>
        /// Needs an areaDescription child in the default namespace with a non-empty value, or it
        /// returns false. Matches an existing wholeBldgUse or activityUse by that value, following
        /// IsWholeBldg. A match is replaced in place; with no match the element is passed to
        /// UpsertElement under the container element.
        /// </summary>
        private bool UpsertInteriorUseElement(System.Xml.Linq.XElement newElement)
        {
            if (newElement == null)
            {
                return false;
            }
            var areaDescElement = newElement.ElementWithDefaultNS("areaDescription");
            if (areaDescElement == null)
            {
                return false;
            }
            var areaDescValue = areaDescElement.Value;
            if (string.IsNullOrEmpty(areaDescValue))
            {
                return false;
            }
            System.Xml.Linq.XElement existingElement = null;
            // The building use type decides which element family is searched, so every room in one
            // run goes to the same family.
            if (IsWholeBldg())
            {
                existingElement = XmlFileHelper.GetElementByParentChildValue("wholeBldgUse", "areaDescription", areaDescValue);
            }
            else
            {
                existingElement = XmlFileHelper.GetElementByParentChildValue("activityUse", "areaDescription", areaDescValue);
            }
            if (existingElement != null)
            {
                // Replacing in place keeps the element's position among its siblings.
                existingElement.ReplaceWith(newElement);
                return true;
            }
            else
            {
                if (IsWholeBldg())
                {
                    return XmlFileHelper.UpsertElement("wholeBldgUses", newElement, "areaDescription");
                }
                else
                {
                    return XmlFileHelper.UpsertElement("activityUses", newElement, "areaDescription");
                }
            }
        }

        /// <summary>
        /// Qualifies a local name with the document namespace through the helper.
        /// </summary>
        private System.Xml.Linq.XName NsWrapper(string elementName)
        {
            return XmlFileHelper.GetNsElementName(elementName);
        }

        /// <summary>
        /// Strips one CDATA wrapper and then surrounding whitespace; null or empty gives an empty
        /// string.
        /// </summary>
        private string NormalizeXmlValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            // Remove CDATA if present
            if (value.StartsWith("<![CDATA[") && value.EndsWith("]]>"))
            {
                // 9 is the length of the opening marker and 12 adds the 3-character closing one,
                // so "<![CDATA[Lobby]]>" (17 characters) gives Substring(9, 5), which is "Lobby".
                value = value.Substring(9, value.Length - 12);
            }
            // Remove new lines and whitespace
            return value.Trim();
        }

        /// <summary>
        /// Matches an existing exteriorUse by areaDescription and replaces it, or upserts under
        /// exteriorUses. Any exception yields false, so one bad group does not stop the rest.
        /// </summary>
        private bool UpsertExteriorUseElement(System.Xml.Linq.XElement newExteriorUseElement)
        {
            try
            {
                var areaDescElement = newExteriorUseElement.ElementWithDefaultNS("areaDescription");
                if (areaDescElement == null)
                {
                    return false;
                }
                var areaDescValue = areaDescElement.Value;
                if (string.IsNullOrEmpty(areaDescValue))
                {
                    return false;
                }
                var existingExteriorUseElement = XmlFileHelper.GetElementByParentChildValue("exteriorUse",
                                                                                            "areaDescription",
                                                                                            areaDescValue);
                if (existingExteriorUseElement != null)
                {
                    existingExteriorUseElement.ReplaceWith(newExteriorUseElement);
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
        /// Whole numbers print without decimals and others with two, with a decimal point in any
        /// culture: 120.0 gives "120" and 120.456 gives "120.46".
        /// </summary>
        private string StrFormatDouble(double value)
        {
            if (value % 1.0 == 0)
            {
                return ((int)value).ToString();
            }
            return value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the schedule's fixture type name. An unknown name, and TRACK_LIGHTING as well,
        /// become LED: "HALOGEN" stays HALOGEN, while "led" fails the case-sensitive check and
        /// becomes LED.
        /// </summary>
        private LightingType GetLightingType(string lightingTypeString)
        {
            LightingType lightingType;
            if (!TryParseEnum(lightingTypeString, out lightingType) ||
                 lightingType == LightingType.TRACK_LIGHTING)
            {
                lightingType = LightingType.LED;
            }
            return lightingType;
        }

        /// <summary>
        /// Enum.IsDefined with a string matches declared names exactly and case-sensitively, so on
        /// failure the result is the enum's zero value.
        /// </summary>
        public static bool TryParseEnum<TEnum>(string value, out TEnum result)
            where TEnum : struct
        {
            if (Enum.IsDefined(typeof(TEnum), value))
            {
                result = (TEnum)Enum.Parse(typeof(TEnum), value);
                return true;
            }
            result = default(TEnum);
            return false;
        }

        /// <summary>
        /// CXL output takes the lamp type from LampTypeOther, which yields null for an unlisted
        /// type; XML output always uses "NONE".
        /// </summary>
        private string GetLampTypeOther(LightingType lightingType)
        {
            string lampType;
            if (IsCxlFile)
            {
                LampTypeOther.TryGetValue(lightingType, out lampType);
            }
            else
            {
                lampType = "NONE";
            }
            return lampType;
        }

        /// <summary>
        /// Builds or updates the exteriorUse for one lighting group. Returns null for a null group,
        /// an index of 0 or less, an empty name, or a group with no countable fixtures. An element
        /// already in the document is reused and changed in place, and its fixtures are merged;
        /// otherwise a new element is built with its own lighting space and fixtures.
        /// </summary>
        private System.Xml.Linq.XElement CreateExteriorUseElement(
            LtgGroupModel ltgGroup
        )
        {
            if (ltgGroup == null)
            {
                return null;
            }
            if (ltgGroup.IxLtgGroup > 0 && !string.IsNullOrEmpty(ltgGroup.Name))
            {
                // Build fixtures list
                List<Fixture> fixturesList = null;
                // Instances flagged EXEMPT are dropped here, and the grouping by schedule key
                // turns each type into a single entry.
                var groupedFixtures = FixtureListDb
                    .Where(a =>
                        a.IxLtgGroup == ltgGroup.IxLtgGroup &&
                        a.IExempt != (int)OvrLtgReasonCode.EXEMPT
                    )
                    .GroupBy(a => a.IxLtgS);
                if (groupedFixtures != null && groupedFixtures.Count() > 0)
                {
                    fixturesList = new List<Fixture>();
                    foreach (var fixtureWithCount in groupedFixtures)
                    {
                        var ixLtgS = fixtureWithCount.Key;
                        var infoFixture = FixtureScheduleListDb.FirstOrDefault(a => a.IxLtgS == ixLtgS);
                        // Schedule rows marked exempt are skipped too, so a type is counted only
                        // when neither the instance nor its schedule row is exempt. For example, 3
                        // instances of type A and 1 of type B give two fixtures with quantities 3
                        // and 1.
                        if (infoFixture != null && infoFixture.BExempt == false)
                        {
                            var quantity = fixtureWithCount.Count();
                            var fixture = CreateFixture(infoFixture);
                            if (fixture != null)
                            {
                                fixture.Quantity = quantity;
                                fixturesList.Add(fixture);
                            }
                        }
                    }
                }
                if (fixturesList == null || fixturesList.Count <= 0)
                {
                    return null;
                }
                // Local variables used to define new element
                var areaDescription = ltgGroup.Name;
                // Every group is written as a special feature area, so its units come out as "ft2"
                // and its powerDensity as 0.16 from the lookups below; a group with no area gets a
                // quantity of 0.
                var exteriorType = ExteriorType.EXTERIOR_SPECIAL_FEATURE;
                var quantityUnits = ExteriorTypeUnitLookup[exteriorType];
                var quantityNumber = ltgGroup.Area.GetValueOrDefault();
                var wattsPerUnit = ExteriorPowerDensityLookup[exteriorType];
                // Look for existing item
                var existingExteriorUse = GetExteriorUseElementFromXml(areaDescription);
                System.Xml.Linq.XNamespace ns = XmlFileHelper.DefaultNamespace;
                if (existingExteriorUse == null)
                {
                    // Only new elements take a position, so reused ones keep their key.
                    var listPosition = GenerateRoomPosition();
                    var isTradable = true;
                    // The CXL form carries a key, wraps areaDescription in CDATA and formats the
                    // quantity. The XML form has no key and writes the raw quantity, with elements
                    // in a different order.
                    if (IsCxlFile)
                    {
                        existingExteriorUse = new System.Xml.Linq.XElement(ns + "exteriorUse",
                            new System.Xml.Linq.XElement(ns + "key", listPosition),
                            new System.Xml.Linq.XElement(ns + "exteriorType", exteriorType.ToString()),
                            new System.Xml.Linq.XElement(ns + "areaDescription", new System.Xml.Linq.XCData(areaDescription)),
                            new System.Xml.Linq.XElement(ns + "powerDensity", wattsPerUnit),
                            new System.Xml.Linq.XElement(ns + "useQuantity", StrFormatDouble(quantityNumber)),
                            new System.Xml.Linq.XElement(ns + "quantityUnits", quantityUnits),
                            new System.Xml.Linq.XElement(ns + "isTradable", isTradable)
                        );
                    }
                    else
                    {
                        existingExteriorUse = new System.Xml.Linq.XElement(ns + "exteriorUse",
                            new System.Xml.Linq.XElement(ns + "areaDescription", areaDescription),
                            new System.Xml.Linq.XElement(ns + "exteriorType", exteriorType.ToString()),
                            new System.Xml.Linq.XElement(ns + "isTradable", isTradable),
                            new System.Xml.Linq.XElement(ns + "powerDensity", wattsPerUnit),
                            new System.Xml.Linq.XElement(ns + "quantityUnits", quantityUnits),
                            new System.Xml.Linq.XElement(ns + "useQuantity", quantityNumber)
                        );
                    }
                }
                if (existingExteriorUse != null)
                {
                    // Adds a lighting space to an element that lacks one. In XML output the new
                    // space has no description child.
                    var exteriorLightingSpaceElement = XmlFileHelper.GetElementByParentAndName(existingExteriorUse,
                                                                    "exteriorLightingSpace");
                    if (exteriorLightingSpaceElement == null)
                    {
                        exteriorLightingSpaceElement = CreateExteriorLightingSpaceElement(
                                                       exteriorType,
                                                       areaDescription,
                                                       quantityNumber,
                                                       quantityUnits);
                        existingExteriorUse.Add(exteriorLightingSpaceElement);
                    }
                    if (exteriorLightingSpaceElement != null)
                    {
                        var fixturesElement = XmlFileHelper.GetElementByParentAndName(exteriorLightingSpaceElement,
                                                                                      "fixtures");
                        // With no fixtures element yet, the whole list is written at once with
                        // positions 0, 1, 2 and so on.
                        if (fixturesElement == null)
                        {
                            var newFixturesElement = CreateFixturesElement(false, fixturesList);
                            if (newFixturesElement != null)
                            {
                                exteriorLightingSpaceElement.Add(newFixturesElement);
                            }
                        }
                        else if (fixturesList != null)
                        {
                            foreach (var fixture in fixturesList)
                            {
                                // Position 0 is passed because a merged fixture does not get a
                                // fresh list position.
                                var newFixtureElement = CreateFixtureElement(false, fixture, 0);
                                if (newFixtureElement != null)
                                {
                                    // An existing fixture matches when the element holding
                                    // TypeOfFixture (typeOfFixture in CXL, fixtureType in XML)
                                    // equals it, ignoring case. Unmatched fixtures are
                                    // appended, and fixtures in the file with no counterpart are
                                    // kept.
                                    var existingFixtureElement = fixturesElement.Elements()
                                        .FirstOrDefault(e => {
                                            var fixtureTypeElement = XmlFileHelper.GetElementByParentAndName(e, IsCxlFile ? "typeOfFixture" : "fixtureType");
                                            return fixtureTypeElement != null && fixtureTypeElement.Value.Equals(fixture.TypeOfFixture,
                                                StringComparison.OrdinalIgnoreCase);
                                        }); // replaces existing fixture with same name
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
                    return existingExteriorUse;
                }
            }
            return null;
        }

        /// <summary>
        /// TypeOfFixture comes from LF_KEY, and LampWattage is always 0. FixtureWattage is the
        /// fixture part alone, without lamp watts, and Quantity is left for the caller to set.
        /// </summary>
        private Fixture CreateFixture(LtgSModel ltgSModel)
        {
            if (ltgSModel != null)
            {
                var fixture = new Fixture
                {
                    TypeOfFixture = ltgSModel.LF_KEY,
                    LampWattage = 0
                };
                var lightingType = GetLightingType(ltgSModel.FixtureType);
                fixture.LightingType = lightingType.ToString();
                fixture.Description = GetFixtureDescription(ltgSModel);
                var fixtureTypeValue = "";
                // The lookup uses the raw FixtureType, so TRACK_LIGHTING maps to "Track Lighting"
                // while LightingType becomes LED. An unmapped type gives an empty FixtureType.
                FixtureTypeConvert.TryGetValue(ltgSModel.FixtureType, out fixtureTypeValue);
                fixture.FixtureType = fixtureTypeValue ?? "";
                fixture.LampType = GetLampTypeOther(lightingType);
                fixture.Ballast = GetBallastFromLtgS(ltgSModel);
                fixture.NumberOfLamps = GetNumLampsFromLtgS(ltgSModel);
                fixture.FixtureWattage = GetFixtureWattsFromLtgS(ltgSModel);
                return fixture;
            }
            return null;
        }

        /// <summary>
        /// Writes one fixture in the shape required by interior or exterior use and by CXL or XML
        /// output; pos appears only as the CXL listPosition. Returns null for a null fixture.
        /// </summary>
        private System.Xml.Linq.XElement CreateFixtureElement(bool isInterior, Fixture fixture, int pos)
        {
            System.Xml.Linq.XElement fixtureElement = null;
            System.Xml.Linq.XNamespace ns = XmlFileHelper.DefaultNamespace;
            if (fixture != null)
            {
                if (isInterior)
                {
                    if (IsCxlFile)
                    {
                        fixtureElement = new System.Xml.Linq.XElement(ns + "fixture",
                            new System.Xml.Linq.XElement(ns + "listPosition", pos),
                            new System.Xml.Linq.XElement(ns + "lampWattage", fixture.LampWattage),
                            new System.Xml.Linq.XElement(ns + "lightingType", fixture.LightingType),
                            new System.Xml.Linq.XElement(ns + "typeOfFixture", new System.Xml.Linq.XCData(fixture.TypeOfFixture)),
                            new System.Xml.Linq.XElement(ns + "description", new System.Xml.Linq.XCData(fixture.Description)),
                            new System.Xml.Linq.XElement(ns + "fixtureType", new System.Xml.Linq.XCData(fixture.FixtureType)),
                            new System.Xml.Linq.XElement(ns + "lampType", fixture.LampType)
                        );
                        // Interior CXL adds a ballast only when one is set and the lighting type
                        // is not LED.
                        if (!string.IsNullOrEmpty(fixture.Ballast) && fixture.LightingType != "LED")
                        {
                            fixtureElement.Add(new System.Xml.Linq.XElement(ns + "ballast", fixture.Ballast));
                        }
                        fixtureElement.Add(
                            new System.Xml.Linq.XElement(ns + "numberOfLamps", fixture.NumberOfLamps),
                            new System.Xml.Linq.XElement(ns + "fixtureWattage", fixture.FixtureWattage),
                            new System.Xml.Linq.XElement(ns + "quantity", fixture.Quantity)
                        );
                    }
                    else
                    {
                        // Interior XML uses TypeOfFixture for both description and fixtureType,
                        // writes zeroed advanced-control fields and an empty lightingControls
                        // element, and has no ballast or lamp count.
                        fixtureElement = new System.Xml.Linq.XElement(ns + "fixture",
                            new System.Xml.Linq.XElement(ns + "advControlsAllowanceAperture", 0),
                                new System.Xml.Linq.XElement(ns + "description", fixture.TypeOfFixture),
                                new System.Xml.Linq.XElement(ns + "fixtureType", fixture.TypeOfFixture),
                                new System.Xml.Linq.XElement(ns + "fixtureWattage", fixture.FixtureWattage),
                                new System.Xml.Linq.XElement(ns + "lampType", fixture.LampType),
                                new System.Xml.Linq.XElement(ns + "lightingControls"),
                                new System.Xml.Linq.XElement(ns + "lightingType", fixture.LightingType),
                                new System.Xml.Linq.XElement(ns + "quantity", fixture.Quantity),
                                new System.Xml.Linq.XElement(ns + "quantityWithAdvControls", 0)
                        );
                    }
                }
                else
                {
                    if (IsCxlFile)
                    {
                        // Exterior CXL includes a ballast only for fluorescent types; a null child
                        // passed to the XElement constructor is simply skipped.
                        fixtureElement = new System.Xml.Linq.XElement(ns + "fixture",
                            new System.Xml.Linq.XElement(ns + "listPosition", pos),
                            new System.Xml.Linq.XElement(ns + "lampWattage", fixture.LampWattage),
                            new System.Xml.Linq.XElement(ns + "lightingType", fixture.LightingType),
                            new System.Xml.Linq.XElement(ns + "typeOfFixture", new System.Xml.Linq.XCData(fixture.TypeOfFixture)),
                            new System.Xml.Linq.XElement(ns + "description", new System.Xml.Linq.XCData(fixture.Description)),
                            new System.Xml.Linq.XElement(ns + "fixtureType", new System.Xml.Linq.XCData(fixture.FixtureType)),
                            new System.Xml.Linq.XElement(ns + "lampType", fixture.LampType),
                            IsFixtureFluorescent(fixture) ? new System.Xml.Linq.XElement(ns + "ballast", fixture.Ballast) : null,
                            new System.Xml.Linq.XElement(ns + "numberOfLamps", fixture.NumberOfLamps),
                            new System.Xml.Linq.XElement(ns + "fixtureWattage", fixture.FixtureWattage),
                            new System.Xml.Linq.XElement(ns + "quantity", fixture.Quantity)
                        );
                    }
                    else
                    {
                        // Exterior XML matches the interior XML shape without
                        // advControlsAllowanceAperture and lampType.
                        fixtureElement = new System.Xml.Linq.XElement(ns + "fixture",
                            new System.Xml.Linq.XElement(ns + "description", fixture.TypeOfFixture),
                            new System.Xml.Linq.XElement(ns + "fixtureType", fixture.TypeOfFixture),
                            new System.Xml.Linq.XElement(ns + "fixtureWattage", fixture.FixtureWattage),
                            new System.Xml.Linq.XElement(ns + "lightingControls"),
                            new System.Xml.Linq.XElement(ns + "lightingType", fixture.LightingType),
                            new System.Xml.Linq.XElement(ns + "quantity", fixture.Quantity),
                            new System.Xml.Linq.XElement(ns + "quantityWithAdvControls", 0)
                        );
                    }
                }
            }
            return fixtureElement;
        }

        /// <summary>
        /// Returns null for a null or empty list, which callers read as "leave the fixtures
        /// unchanged". The constructor enumerates the projection at once, numbering positions by
        /// list index.
        /// </summary>
        private System.Xml.Linq.XElement CreateFixturesElement(bool isInterior, List<Fixture> fixtures)
        {
            System.Xml.Linq.XElement newFixturesElement = null;
            if (fixtures != null && fixtures.Count > 0)
            {
                newFixturesElement = new System.Xml.Linq.XElement(XmlFileHelper.DefaultNamespace + "fixtures",
                    fixtures.Select((fixture, index) => CreateFixtureElement(isInterior, fixture, index)));
            }
            return newFixturesElement;
        }

        /// <summary>
        /// A case-insensitive substring test, so both LONG_FLUOR and COMP_FLUOR count as
        /// fluorescent.
        /// </summary>
        private bool IsFixtureFluorescent(Fixture fixture)
        {
            return fixture.LightingType.IndexOf("FLUOR",
                StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Finds the exteriorUse whose areaDescription equals the given text; returns null when no
        /// document is loaded or the text is empty.
        /// </summary>
        private System.Xml.Linq.XElement GetExteriorUseElementFromXml(string areaDescription)
        {
            if (IsXmlLoaded && !string.IsNullOrEmpty(areaDescription))
            {
                return XmlFileHelper.GetParentElementByChildValue("exteriorUse",
                    "areaDescription", areaDescription);
            }
            return null;
        }

        /// <summary>
        /// In CXL output the space gets a CDATA description from FormatExteriorTypeDescription; in
        /// XML output it is returned empty.
        /// </summary>
        private System.Xml.Linq.XElement CreateExteriorLightingSpaceElement(ExteriorType exteriorType, string areaDescription, double useQuantity, string quantityUnits)
        {
            System.Xml.Linq.XNamespace ns = XmlFileHelper.DefaultNamespace;
            var newExteriorLightingSpaceElement = new System.Xml.Linq.XElement(ns + "exteriorLightingSpace");
            if (IsCxlFile)
            {
                newExteriorLightingSpaceElement.Add(
                    new System.Xml.Linq.XElement(ns + "description",
                        new System.Xml.Linq.XCData(FormatExteriorTypeDescription(exteriorType, areaDescription,
                        useQuantity, quantityUnits)))
                );
            }
            return newExteriorLightingSpaceElement;
        }

        /// <summary>
        /// Case-insensitive comparison with the WHOLE_BLDG name; BldgUseType must already have been
        /// read by LoadBuildingInfoFromXml.
        /// </summary>
        private bool IsWholeBldg()
        {
            return BldgUseType.Equals(BuildingUseType.WHOLE_BLDG.ToString(), StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// One switch decides, for every room, whether a wholeBldgUse or an activityUse element is
        /// built.
        /// </summary>
        private System.Xml.Linq.XElement CreateInteriorUseElement(RoomLModel roomL)
        {
            if (IsWholeBldg())
            {
                return CreateWholeBldgUseElement(roomL);
            }
            else
            {
                return CreateActivityUseElement(roomL);
            }
        }

        /// <summary>
        /// Builds or updates the wholeBldgUse for a room, or returns null when the room has no
        /// schedule entry. Unlike activity uses, it returns an element even when the room has no
        /// fixtures. An existing fixtures element is replaced wholesale rather than merged.
        /// </summary>
        private System.Xml.Linq.XElement CreateWholeBldgUseElement(RoomLModel roomL)
        {
            if (roomL == null)
            {
                return null;
            }
            System.Xml.Linq.XElement newWholeBldgUseElement = null;
            var roomS = RoomScheduleListDb.FirstOrDefault(a => a.IxRoomS == roomL.IxRoomS);
            if (roomS != null)
            {
                List<Fixture> fixturesList = null;
                // Only fixtures outside any lighting group (IxLtgGroup 0) count as interior, and
                // EXEMPT instances are left out.
                var groupedFixtures = FixtureListDb
                    .Where(a =>
                        a.IxRoomL == roomL.IxRoomL &&
                        a.IxLtgGroup == 0 &&
                        a.IExempt != (int)OvrLtgReasonCode.EXEMPT
                    )
                    .GroupBy(a => a.IxLtgS);
                if (groupedFixtures != null && groupedFixtures.Count() > 0)
                {
                    fixturesList = new List<Fixture>();
                    foreach (var fixtureWithCount in groupedFixtures)
                    {
                        var ixLtgS = fixtureWithCount.Key;
                        var infoFixture = FixtureScheduleListDb.FirstOrDefault(a => a.IxLtgS == ixLtgS);
                        if (infoFixture != null && infoFixture.BExempt == false)
                        {
                            var quantity = fixtureWithCount.Count();
                            var fixture = CreateFixture(infoFixture);
                            if (fixture != null)
                            {
                                fixture.Quantity = quantity;
                                fixturesList.Add(fixture);
                            }
                        }
                    }
                }
                // Local variables used to define new element
                var key = roomL.IxRoomL;
                // Every room is written as an office, whatever its name.
                var wholeBldgType = WholeBldgType.WHOLE_BUILDING_OFFICE;
                var areaDescription = roomL.Number;
                // Rounded to two decimals before formatting, so a height of 9.456 becomes "9.46".
                var ceilingHeight = Math.Round(roomL.CeilingHeight.GetValueOrDefault(), 2);
                var floorArea = Math.Round(roomL.Area.GetValueOrDefault(), 2);
                // Look for existing item
                newWholeBldgUseElement = GetWholeBldgUseElementFromXml(areaDescription);
                if (newWholeBldgUseElement == null)
                {
                    // New elements start with a power density and internal load of 0; their key is
                    // the room index and their listPosition comes from the shared counter.
                    var wattsPerUnit = 0;
                    var listPosition = GenerateRoomPosition();
                    var internalLoad = 0.0;
                    var constructionType = ConstructionType.NON_RESIDENTIAL;
                    System.Xml.Linq.XNamespace ns = XmlFileHelper.DefaultNamespace;
                    newWholeBldgUseElement = new System.Xml.Linq.XElement(ns + "wholeBldgUse",
                        new System.Xml.Linq.XElement(ns + "wholeBldgType", wholeBldgType.ToString()),
                        new System.Xml.Linq.XElement(ns + "key", key),
                        new System.Xml.Linq.XElement(ns + "areaDescription", new System.Xml.Linq.XCData(areaDescription)),
                        new System.Xml.Linq.XElement(ns + "powerDensity", wattsPerUnit),
                        new System.Xml.Linq.XElement(ns + "internalLoad", internalLoad),
                        new System.Xml.Linq.XElement(ns + "ceilingHeight", StrFormatDouble(ceilingHeight)),
                        new System.Xml.Linq.XElement(ns + "listPosition", listPosition),
                        new System.Xml.Linq.XElement(ns + "constructionType", constructionType.ToString()),
                        new System.Xml.Linq.XElement(ns + "floorArea", StrFormatDouble(floorArea))
                    );
                }
                if (newWholeBldgUseElement != null)
                {
                    var intLightingSpaceElement = XmlFileHelper.GetElementByParentAndName(newWholeBldgUseElement,
                                                                                            "interiorLightingSpace");
                    if (intLightingSpaceElement == null)
                    {
                        intLightingSpaceElement = CreateInteriorLightingSpaceElement(
                                                      wholeBldgType, areaDescription, floorArea);
                        if (intLightingSpaceElement != null)
                        {
                            newWholeBldgUseElement.Add(intLightingSpaceElement);
                        }
                    }
                    if (intLightingSpaceElement != null)
                    {
                        // CreateFixturesElement returns null when the room has no fixtures, and in
                        // that case the existing fixtures are left as they are.
                        var fixturesElement = CreateFixturesElement(true, fixturesList);
                        if (fixturesElement != null)
                        {
                            var existingFixturesElement = XmlFileHelper
                            .GetElementByParentAndName(intLightingSpaceElement,
                                                                     "fixtures");
                            if (existingFixturesElement != null)
                            {
                                existingFixturesElement.ReplaceWith(fixturesElement);
                            }
                            else
                            {
                                intLightingSpaceElement.Add(fixturesElement);
                            }
                        }
                    }
                }
            }
            return newWholeBldgUseElement;
        }

        /// <summary>
        /// Returns null when either argument is null. Otherwise it returns a list with one entry
        /// per non-exempt schedule type, empty when nothing matches, grouped the same way as in
        /// CreateWholeBldgUseElement.
        /// </summary>
        private List<Fixture> GetGroupedRoomFixtures(RoomLModel roomL, RoomSModel roomS)
        {
            if (roomL == null || roomS == null)
            {
                return null;
            }
            var fixturesList = new List<Fixture>();
            var groupedFixtures = FixtureListDb
                .Where(a => a.IxRoomL == roomL.IxRoomL && a.IxLtgGroup == 0 && a.IExempt != (int)OvrLtgReasonCode.EXEMPT)
                .GroupBy(a => a.IxLtgS);
            if (groupedFixtures != null && groupedFixtures.Count() > 0)
            {
                fixturesList = new List<Fixture>();
                foreach (var fixtureWithCount in groupedFixtures)
                {
                    var ixLtgS = fixtureWithCount.Key;
                    var infoFixture = FixtureScheduleListDb.FirstOrDefault(a => a.IxLtgS == ixLtgS);
                    if (infoFixture != null && infoFixture.BExempt == false)
                    {
                        var quantity = fixtureWithCount.Count();
                        var fixture = CreateFixture(infoFixture);
                        if (fixture != null)
                        {
                            fixture.Quantity = quantity;
                            fixturesList.Add(fixture);
                        }
                    }
                }
            }
            return fixturesList;
        }

        /// <summary>
        /// Builds or updates the activityUse for a room. It returns null when the room has no
        /// schedule entry or no countable fixtures. The activity type is guessed from the room
        /// number text, and that guess sets the power density, internal load and lighting space
        /// description of a new element.
        /// </summary>
        private System.Xml.Linq.XElement CreateActivityUseElement(RoomLModel roomL)
        {
            if (roomL == null)
            {
                return null;
            }
            System.Xml.Linq.XElement newActivityUseElement = null;
            var roomS = RoomScheduleListDb.FirstOrDefault(a => a.IxRoomS == roomL.IxRoomS);
            if (roomS != null)
            {
                List<Fixture> fixturesList = GetGroupedRoomFixtures(roomL, roomS);
                // No fixtures means the user hasn't installed any
                if(fixturesList == null || fixturesList.Count == 0)
                {
                    return null;
                }
                // Local variables
                var floorArea = Math.Round(roomL.Area.GetValueOrDefault(), 2);
                var customDesc = roomL.Number;
                // For example, a room number such as "Storage" may match ACTIVITY_COMMON_STORAGE,
                // while a plain number usually falls back to enclosed office.
                var closestActivityType = FindClosestActivityTypeMatchJaccard(customDesc);
                // Look for existing item
                newActivityUseElement = GetActivityUseElementFromXml(roomL.Number);
                if (newActivityUseElement == null)
                {
                    var key = roomL.IxRoomL;
                    var ceilingHeight = Math.Round(roomL.CeilingHeight.GetValueOrDefault(), 2);
                    var areaDescription = roomL.Number;
                    var activityDescription = roomL.Number;
                    var wattsPerArea = 0.0;
                    // TryGetValue leaves 0 when the matched type has no entry, so such rooms get a
                    // power density and load of 0.
                    InteriorPowerDensityLookup.TryGetValue(closestActivityType, out wattsPerArea);
                    var listPosition = GenerateRoomPosition();
                    var internalLoad = 0.0;
                    InternalLoadLookup.TryGetValue(closestActivityType, out internalLoad);
                    var constructionType = ConstructionType.NON_RESIDENTIAL;
                    System.Xml.Linq.XNamespace ns = XmlFileHelper.DefaultNamespace;
                    // The CXL form carries a key, a listPosition, CDATA descriptions and a ceiling
                    // height. The XML form instead links to a building area through bldgUseKey,
                    // set to the first key that WholeBldgUses yields.
                    if (IsCxlFile)
                    {
                        newActivityUseElement = new System.Xml.Linq.XElement(ns + "activityUse",
                            new System.Xml.Linq.XElement(ns + "key", key),
                            new System.Xml.Linq.XElement(ns + "activityType", closestActivityType.ToString()),
                            new System.Xml.Linq.XElement(ns + "activityDescription", new System.Xml.Linq.XCData(activityDescription)),
                            new System.Xml.Linq.XElement(ns + "areaDescription", new System.Xml.Linq.XCData(areaDescription)),
                            new System.Xml.Linq.XElement(ns + "powerDensity", wattsPerArea),
                            new System.Xml.Linq.XElement(ns + "ceilingHeight", StrFormatDouble(ceilingHeight)),
                            new System.Xml.Linq.XElement(ns + "internalLoad", internalLoad),
                            new System.Xml.Linq.XElement(ns + "listPosition", listPosition),
                            new System.Xml.Linq.XElement(ns + "constructionType", constructionType.ToString()),
                            new System.Xml.Linq.XElement(ns + "floorArea", StrFormatDouble(floorArea))
                        );
                    }
                    else
                    {
                        newActivityUseElement = new System.Xml.Linq.XElement(ns + "activityUse",
                            new System.Xml.Linq.XElement(ns + "areaDescription", areaDescription),
                            new System.Xml.Linq.XElement(ns + "constructionType", constructionType.ToString()),
                            new System.Xml.Linq.XElement(ns + "floorArea", StrFormatDouble(floorArea)),
                            new System.Xml.Linq.XElement(ns + "internalLoad", internalLoad),
                            new System.Xml.Linq.XElement(ns + "powerDensity", wattsPerArea),
                            new System.Xml.Linq.XElement(ns + "activityType", closestActivityType.ToString()),
                            new System.Xml.Linq.XElement(ns + "bldgUseKey", WholeBldgUses.FirstOrDefault().Key)
                        );
                    }
                }
                if (newActivityUseElement != null)
                {
                    var intLightingSpaceElement = XmlFileHelper.GetElementByParentAndName(newActivityUseElement,
                                                                                          "interiorLightingSpace");
                    // A new lighting space is described from the guessed activity type and the
                    // rounded floor area.
                    if (intLightingSpaceElement == null)
                    {
                        intLightingSpaceElement = CreateInteriorLightingSpaceElement(
                                                      closestActivityType, roomL.Number, floorArea);
                        newActivityUseElement.Add(intLightingSpaceElement);
                    }
                    if (intLightingSpaceElement != null)
                    {
                        var fixturesElement = XmlFileHelper.GetElementByParentAndName(intLightingSpaceElement,
                                                                                         "fixtures");
                        // Without a fixtures element the full list is written; otherwise each
                        // fixture replaces the one with the same type or is appended, as in the
                        // exterior merge.
                        if (fixturesElement == null)
                        {
                            var newFixturesElement = CreateFixturesElement(true, fixturesList);
                            if(newFixturesElement != null)
                            {
                                intLightingSpaceElement.Add(newFixturesElement);
                            }
                        }
                        else
                        {
                            // add or replace indiviudal fixtures
                            foreach (var fixture in fixturesList)
                            {
                                var newFixtureElement = CreateFixtureElement(true, fixture, 0);
                                if (newFixtureElement != null)
                                {
                                    var existingFixtureElement = fixturesElement.Elements()
                                        .FirstOrDefault(e => {
                                            var fixtureTypeElement = XmlFileHelper.GetElementByParentAndName(e, IsCxlFile ? "typeOfFixture" : "fixtureType");
                                            return fixtureTypeElement != null && fixtureTypeElement.Value.Equals(fixture.TypeOfFixture,
                                                StringComparison.OrdinalIgnoreCase);
                                        }); // replaces existing fixture with same name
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
                return newActivityUseElement;
            }
            return null;
        }

        /// <summary>
        /// Returns null for an empty description. CXL output adds the five alteration fields only
        /// for alteration projects, while XML output always carries them as zeros; the allowance
        /// and room-cavity values start at zero.
        /// </summary>
        private System.Xml.Linq.XElement CreateInteriorLightingSpaceElement(string description)
        {
            System.Xml.Linq.XElement newIntLightingSpaceElement = null;
            System.Xml.Linq.XNamespace ns = XmlFileHelper.DefaultNamespace;
            if (!string.IsNullOrEmpty(description))
            {
                var allowanceFloorArea = 0.0;
                var rcrPerimeter = 0.0;
                var rcrFloorToWorkplaneHeight = 0.0;
                var rcrWorkplaneToLuminaireHeight = 0.0;
                if (IsCxlFile)
                {
                    newIntLightingSpaceElement = new System.Xml.Linq.XElement(ns + "interiorLightingSpace",
                        new System.Xml.Linq.XElement(ns + "description", new System.Xml.Linq.XCData(description)),
                        new System.Xml.Linq.XElement(ns + "allowanceType", AllowanceType.ALLOWANCE_NONE.ToString()),
                        new System.Xml.Linq.XElement(ns + "allowanceFloorArea", allowanceFloorArea),
                        new System.Xml.Linq.XElement(ns + "rcrPerimeter", rcrPerimeter),
                        new System.Xml.Linq.XElement(ns + "rcrFloorToWorkplaneHeight", rcrFloorToWorkplaneHeight),
                        new System.Xml.Linq.XElement(ns + "rcrWorkplaneToLuminaireHeight", rcrWorkplaneToLuminaireHeight)
                    );
                    if (IsAlteration)
                    {
                        newIntLightingSpaceElement.Add(
                            new System.Xml.Linq.XElement(ns + "altExemptType", "EXEMPT_NOT_SET"),
                            new System.Xml.Linq.XElement(ns + "preAltNumberFixtures", 0),
                            new System.Xml.Linq.XElement(ns + "numFixturesAlteredOrAdded", 0),
                            new System.Xml.Linq.XElement(ns + "preAltTotalWattage", 0.0),
                            new System.Xml.Linq.XElement(ns + "postAltTotalWattage", 0.0)
                        );
                    }
                }
                else
                {
                    newIntLightingSpaceElement = new System.Xml.Linq.XElement(ns + "interiorLightingSpace",
                        new System.Xml.Linq.XElement(ns + "allowanceFloorArea", allowanceFloorArea),
                        new System.Xml.Linq.XElement(ns + "description", description),
                        new System.Xml.Linq.XElement(ns + "numFixturesAlteredOrAdded", 0.0),
                        new System.Xml.Linq.XElement(ns + "postAltTotalWattage", 0.0),
                        new System.Xml.Linq.XElement(ns + "preAltNumberFixtures", 0.0),
                        new System.Xml.Linq.XElement(ns + "preAltTotalWattage", 0.0),
                        new System.Xml.Linq.XElement(ns + "rcrFloorToWorkplaneHeight", rcrFloorToWorkplaneHeight),
                        new System.Xml.Linq.XElement(ns + "rcrPerimeter", rcrPerimeter),
                        new System.Xml.Linq.XElement(ns + "rcrWorkplaneToLuminaireHeight", rcrWorkplaneToLuminaireHeight)    
                    );
                }
            }
            return newIntLightingSpaceElement;
        }

        /// <summary>
        /// Builds the description from a whole-building type, with areas always in "sq.ft.".
        /// </summary>
        private System.Xml.Linq.XElement CreateInteriorLightingSpaceElement(WholeBldgType wholeBldgType, string areaDescription, double floorArea)
        {
            return CreateInteriorLightingSpaceElement(CreateInteriorLightingSpaceDescription(
                areaDescription, wholeBldgType, floorArea, "sq.ft."));
        }

        /// <summary>
        /// Same as the overload above, but describes the space with an activity type.
        /// </summary>
        private System.Xml.Linq.XElement CreateInteriorLightingSpaceElement(ActivityType activityType, string areaDescription, double floorArea)
        {
            return CreateInteriorLightingSpaceElement(CreateInteriorLightingSpaceDescription(
                areaDescription, activityType, floorArea, "sq.ft."));
        }

        /// <summary>
        /// Produces "name (type description, area unit)"; room "101" with 250.5 gives "101 (...,
        /// 250.50 sq.ft.)", since StrFormatDouble prints non-whole values with two decimals.
        /// </summary>
        private string CreateInteriorLightingSpaceDescription(string areaDescription, WholeBldgType wholeBldgType, double dArea, string unitType)
        {
            var wholeBldgDesc = wholeBldgType.GetDescription();
            return string.Format("{0} ({1}, {2} {3})", areaDescription, wholeBldgDesc, StrFormatDouble(dArea), unitType);
        }

        private string CreateInteriorLightingSpaceDescription(string areaDescription, ActivityType activityType, double dArea, string unitType)
        {
            var activityDesc = activityType.GetDescription();
            return string.Format("{0} ({1}, {2} {3})", areaDescription, activityDesc, StrFormatDouble(dArea), unitType);
        }

        /// <summary>
        /// Gives "name (area unit)", for example "Canopy (1200.50 ft2)".
        /// </summary>
        private string CreateExteriorLightingSpaceDescription(string areaDescription, double dArea, string unitType)
        {
            return string.Format("{0} ({1} {2})", areaDescription, StrFormatDouble(dArea), unitType);
        }
        
        /// <summary>
        /// Floors the area to a whole number, so 1200.7 ft2 becomes "1200", and uses the type's
        /// description. With a name the result is "Canopy (Special feature area, 1200 ft2)";
        /// without one it is "Special feature area (1200 ft2)".
        /// </summary>
        private string FormatExteriorTypeDescription(ExteriorType exteriorType, string areaDescription, double area, string unitDesc)
        {
            var desc = "";
            var areaString = ((int)Math.Floor(area)).ToString();
            var extTypeDesc = ExteriorTypeDescLookup[exteriorType];
            if (string.IsNullOrEmpty(areaDescription))
            {
                desc = string.Format("{0} ({1} {2})", extTypeDesc, areaString, unitDesc);
            }
            else
            {
                desc = string.Format("{0} ({1}, {2} {3})", areaDescription, extTypeDesc, areaString, unitDesc);
            }
            return desc;
        }
        #endregion

        #region Lookups
        /// <summary>
        /// Keyed by the schedule's raw FixtureType string, not the parsed LightingType.
        /// </summary>
        private static Dictionary<string, string> FixtureTypeConvert = new Dictionary<string, string> 
        {
            {"LONG_FLUOR", "Linear Fluorescent"},
            {"COMP_FLUOR", "Compact Fluorescent"},
            {"HID", "HID"},
            {"INCANDESCENT", "Incandescent"},
            {"HALOGEN", "Halogen" },
            {"TRACK_LIGHTING", "Track Lighting" },
            {"LED", "LED" },
            {"INDUCTION", "Induction" }
        };

        /// <summary>
        /// Lamp type written for each lighting type in CXL output.
        /// </summary>
        private static Dictionary<LightingType, string> LampTypeOther = new Dictionary<LightingType, string>
        {
            { LightingType.LONG_FLUOR, "Other" },
            { LightingType.COMP_FLUOR, "Other" },
            { LightingType.HID, "Other" },
            { LightingType.INCANDESCENT, "Incandescent Other" },
            { LightingType.HALOGEN, "Other" },
            { LightingType.TRACK_LIGHTING, "" },
            { LightingType.LED, "Other" },
            { LightingType.INDUCTION, "Other" },
        };

        /// <summary>
        /// Power density per exterior type, written as powerDensity and measured in the units given
        /// by ExteriorTypeUnitLookup.
        /// </summary>
        private static Dictionary<ExteriorType, double> ExteriorPowerDensityLookup = new Dictionary<ExteriorType, double>
        {
            {ExteriorType.EXTERIOR_ATM_NIGHT_DEPOSIT, 90.0},
            {ExteriorType.EXTERIOR_DRIVE_UP_WINDOW, 400.0},
            {ExteriorType.EXTERIOR_DRIVEWAY, 0.1},
            {ExteriorType.EXTERIOR_EMERGENCY_SERVICES, 0.5},
            {ExteriorType.EXTERIOR_ENTRY_CANOPY, 0.4},
            {ExteriorType.EXTERIOR_SALES_CANOPY, 0.8},
            {ExteriorType.EXTERIOR_GUARDED_FACILITY, 0.75},
            {ExteriorType.EXTERIOR_ILLUMINATED_AREA_WALL, 0.15},
            {ExteriorType.EXTERIOR_ILLUMINATED_LENGTH_WALL, 3.75},
            {ExteriorType.EXTERIOR_MAIN_ENTRY, 30.0},
            {ExteriorType.EXTERIOR_OTHER_ENTRY, 20.0},
            {ExteriorType.EXTERIOR_OUTDOOR_SALES, 0.5},
            {ExteriorType.EXTERIOR_PARKING_AREA, 0.1},
            {ExteriorType.EXTERIOR_PARKING_NEAR_24_HOUR_RETAIL, 800.0},
            {ExteriorType.EXTERIOR_PLAZA_AREA, 0.16},
            {ExteriorType.EXTERIOR_PEDESTRIAN_TUNNEL, 0.2},
            {ExteriorType.EXTERIOR_SALES_LOT_STREET_FRONTAGE, 10.0},
            {ExteriorType.EXTERIOR_SPECIAL_FEATURE, 0.16},
            {ExteriorType.EXTERIOR_STAIRWAY, 1.0},
        };

        /// <summary>
        /// Power densities keyed by the older ActivityType2009 values, covering the same types as
        /// InternalLoadLookup2009.
        /// </summary>
        public static Dictionary<ActivityType2009, double> InteriorPowerDensityLookup2009 = new Dictionary<ActivityType2009, double>
        {
            {ActivityType2009.ACTIVITY_AUTO_REPAIR, 0.9},
            {ActivityType2009.ACTIVITY_LAW_COURTHOUSE, 1.2},
            {ActivityType2009.ACTIVITY_COMMON_CONFERENCE_HALL, 1.2},
            {ActivityType2009.ACTIVITY_FOOD_LOUNGE, 1.3},
            {ActivityType2009.ACTIVITY_FOOD_CAFETERIA, 1.4},
            {ActivityType2009.ACTIVITY_COMMON_DORM, 1.0},
            {ActivityType2009.ACTIVITY_GYM_EXERCISE, 1.0},
            {ActivityType2009.ACTIVITY_COMMON_HOSPITAL, 1.2},
            {ActivityType2009.ACTIVITY_COMMON_HOTEL, 1.0},
            {ActivityType2009.ACTIVITY_COMMON_MANUFACTURING, 1.3},
            {ActivityType2009.ACTIVITY_COMMON_MOTEL, 1.0},
            {ActivityType2009.ACTIVITY_MULTIFAMILY, 0.7},
            {ActivityType2009.ACTIVITY_COMMON_OFFICE, 1.0},
            {ActivityType2009.ACTIVITY_COMMON_RELIGIOUS, 1.3},
        };

        public static Dictionary<ActivityType2009, double> InternalLoadLookup2009 = new Dictionary<ActivityType2009, double>
        {
            {ActivityType2009.ACTIVITY_AUTO_REPAIR, 1.74},
            {ActivityType2009.ACTIVITY_LAW_COURTHOUSE, 1.80},
            {ActivityType2009.ACTIVITY_COMMON_CONFERENCE_HALL, 2.40},
            {ActivityType2009.ACTIVITY_FOOD_LOUNGE, 1.67},
            {ActivityType2009.ACTIVITY_FOOD_CAFETERIA, 1.97},
            {ActivityType2009.ACTIVITY_COMMON_DORM, 1.42},
            {ActivityType2009.ACTIVITY_GYM_EXERCISE, 2.25},
            {ActivityType2009.ACTIVITY_COMMON_HOSPITAL, 2.34},
            {ActivityType2009.ACTIVITY_COMMON_HOTEL, 1.62},
            {ActivityType2009.ACTIVITY_COMMON_MANUFACTURING, 2.82},
            {ActivityType2009.ACTIVITY_COMMON_MOTEL, 1.92},
            {ActivityType2009.ACTIVITY_MULTIFAMILY, 1.42},
            {ActivityType2009.ACTIVITY_COMMON_OFFICE, 1.70},
            {ActivityType2009.ACTIVITY_COMMON_RELIGIOUS, 3.05},
        };

        /// <summary>
        /// Internal load written for a new activityUse, keyed by the matched activity type.
        /// </summary>
        public static Dictionary<ActivityType, double> InternalLoadLookup = new Dictionary<ActivityType, double>
        {
            { ActivityType.ACTIVITY_COMMON_AUDIENCE_AREA_OTHER, 1.95 },
            { ActivityType.ACTIVITY_COMMON_AUDIENCE_AREA, 1.95 },
            { ActivityType.ACTIVITY_COMMON_LECTURE_HALL, 1.95 },
            { ActivityType.ACTIVITY_COMMON_COMPUTER_ROOM, 1.95 },
            { ActivityType.ACTIVITY_COMMON_COPY_PRINT_ROOM, 1.95 },
            { ActivityType.ACTIVITY_COMMON_DINING_GENERAL, 1.95 },
            { ActivityType.ACTIVITY_COMMON_DINING_RESTAURANT, 1.95 },
            { ActivityType.ACTIVITY_COMMON_DINING_CAFETERIA_FAST_FOOR, 1.95 },
            { ActivityType.ACTIVITY_COMMON_GUEST_ROOM, 1.95 },
            { ActivityType.ACTIVITY_COMMON_GENERAL_SEATING_AREA, 1.95 },
            { ActivityType.ACTIVITY_COMMON_FOOD_PREP, 1.95 },
            { ActivityType.ACTIVITY_COMMON_LABORATORY_CLASSROOM, 1.95 },
            { ActivityType.ACTIVITY_COMMON_LAUNDRY_WASH_AREA, 1.95 },
            { ActivityType.ACTIVITY_COMMON_LOADING_DOCK, 1.95 },
            { ActivityType.ACTIVITY_COMMON_LOUNGE, 1.95 },
            { ActivityType.ACTIVITY_COMMON_OFFICE_ENCLOSED, 1.95 },
            { ActivityType.ACTIVITY_COMMON_OFFICE_OPEN, 1.95 },
            { ActivityType.ACTIVITY_COMMON_RESTROOM, 1.95 },
            { ActivityType.ACTIVITY_COMMON_LOBBY, 1.95 },
            { ActivityType.ACTIVITY_COMMON_STAIRS, 1.95 },
            { ActivityType.ACTIVITY_COMMON_STORAGE, 0.75 },
            { ActivityType.ACTIVITY_COMMON_WORKSHOP, 0.75 },
        };

        /// <summary>
        /// Power density written for a new activityUse; types missing from it give 0.
        /// </summary>
        public static Dictionary<ActivityType, double> InteriorPowerDensityLookup = new Dictionary<ActivityType, double>
        {
            { ActivityType.ACTIVITY_COMMON_AUDIENCE_AREA_OTHER, 0.33},
            { ActivityType.ACTIVITY_COMMON_AUDIENCE_AREA, 0.61},
            { ActivityType.ACTIVITY_COMMON_LECTURE_HALL, 0.71 },
            { ActivityType.ACTIVITY_COMMON_COMPUTER_ROOM, 0.94 },
            { ActivityType.ACTIVITY_COMMON_COPY_PRINT_ROOM, 0.31 },
            { ActivityType.ACTIVITY_COMMON_DINING_GENERAL, 0.43 },
            { ActivityType.ACTIVITY_COMMON_DINING_RESTAURANT, 0.60 },
            { ActivityType.ACTIVITY_COMMON_DINING_CAFETERIA_FAST_FOOR, 0.40 },
            { ActivityType.ACTIVITY_COMMON_GUEST_ROOM, 0.41},
            { ActivityType.ACTIVITY_COMMON_GENERAL_SEATING_AREA, 0.23 },
            { ActivityType.ACTIVITY_COMMON_FOOD_PREP, 1.09 },
            { ActivityType.ACTIVITY_COMMON_LABORATORY_CLASSROOM, 1.11 },
            { ActivityType.ACTIVITY_COMMON_LAUNDRY_WASH_AREA, 0.53 },
            { ActivityType.ACTIVITY_COMMON_LOADING_DOCK, 0.88 },
            { ActivityType.ACTIVITY_COMMON_LOUNGE, 0.59 },
            { ActivityType.ACTIVITY_COMMON_OFFICE_ENCLOSED, 0.74 },
            { ActivityType.ACTIVITY_COMMON_OFFICE_OPEN, 0.61 },
            { ActivityType.ACTIVITY_COMMON_RESTROOM, 0.63 },
            { ActivityType.ACTIVITY_COMMON_LOBBY, 0.84 },
            { ActivityType.ACTIVITY_COMMON_STAIRS, 0.49  },
            { ActivityType.ACTIVITY_COMMON_STORAGE, 0.38 },
            { ActivityType.ACTIVITY_COMMON_WORKSHOP, 1.26 },
        };

        /// <summary>
        /// Quantity units for each exterior type, written as quantityUnits.
        /// </summary>
        private static Dictionary<ExteriorType, string> ExteriorTypeUnitLookup = new Dictionary<ExteriorType, string>
        {
            {ExteriorType.EXTERIOR_ATM_NIGHT_DEPOSIT, "machines"},
            {ExteriorType.EXTERIOR_DRIVE_UP_WINDOW, "windows or doors"},
            {ExteriorType.EXTERIOR_DRIVEWAY, "ft2"},
            {ExteriorType.EXTERIOR_EMERGENCY_SERVICES, "ft2"},
            {ExteriorType.EXTERIOR_ENTRY_CANOPY, "ft2"},
            {ExteriorType.EXTERIOR_SALES_CANOPY, "ft2"},
            {ExteriorType.EXTERIOR_GUARDED_FACILITY, "ft2"},
            {ExteriorType.EXTERIOR_ILLUMINATED_AREA_WALL, "ft2"},
            {ExteriorType.EXTERIOR_ILLUMINATED_LENGTH_WALL, "ft"},
            {ExteriorType.EXTERIOR_MAIN_ENTRY, "ft of door width"},
            {ExteriorType.EXTERIOR_OTHER_ENTRY, "ft of door width"},
            {ExteriorType.EXTERIOR_OUTDOOR_SALES, "ft2"},
            {ExteriorType.EXTERIOR_PARKING_AREA, "ft2"},
            {ExteriorType.EXTERIOR_PARKING_NEAR_24_HOUR_RETAIL, "main entrys"},
            {ExteriorType.EXTERIOR_PLAZA_AREA, "ft2"},
            {ExteriorType.EXTERIOR_PEDESTRIAN_TUNNEL, "ft2"},
            {ExteriorType.EXTERIOR_SALES_LOT_STREET_FRONTAGE, "ft"},
            {ExteriorType.EXTERIOR_SPECIAL_FEATURE, "ft2"},
            {ExteriorType.EXTERIOR_STAIRWAY, "ft2"}
        };

        /// <summary>
        /// Text used in exterior lighting space descriptions, one entry per exterior type.
        /// </summary>
        private static Dictionary<ExteriorType, string> ExteriorTypeDescLookup = new Dictionary<ExteriorType, string>
        {
            {ExteriorType.EXTERIOR_ATM_NIGHT_DEPOSIT, "ATM/Night depository location"},
            {ExteriorType.EXTERIOR_DRIVE_UP_WINDOW, "Drive-up windows/doors"},
            {ExteriorType.EXTERIOR_DRIVEWAY, "Driveway"},
            {ExteriorType.EXTERIOR_EMERGENCY_SERVICES, "Emergency services, loading area"},
            {ExteriorType.EXTERIOR_ENTRY_CANOPY, "Entry canopy"},
            {ExteriorType.EXTERIOR_SALES_CANOPY, "Free standing/attached sales canopy"},
            {ExteriorType.EXTERIOR_GUARDED_FACILITY, "Guarded facility, entrance/inspection area"},
            {ExteriorType.EXTERIOR_ILLUMINATED_AREA_WALL, "Illuminated area of facade wall or surface"},
            {ExteriorType.EXTERIOR_ILLUMINATED_LENGTH_WALL, "Illuminated length of facade wall or surface"},
            {ExteriorType.EXTERIOR_MAIN_ENTRY, "Main entry"},
            {ExteriorType.EXTERIOR_OTHER_ENTRY, "Other door"},
            {ExteriorType.EXTERIOR_OUTDOOR_SALES, "Outdoor sales area/lot"},
            {ExteriorType.EXTERIOR_PARKING_AREA, "Parking area"},
            {ExteriorType.EXTERIOR_PARKING_NEAR_24_HOUR_RETAIL, "Parking near 24-hour retail entrance"},
            {ExteriorType.EXTERIOR_PLAZA_AREA, "Plaza area"},
            {ExteriorType.EXTERIOR_PEDESTRIAN_TUNNEL, "Pedestrian tunnel"},
            {ExteriorType.EXTERIOR_SALES_LOT_STREET_FRONTAGE, "Sales lot street frontage"},
            {ExteriorType.EXTERIOR_SPECIAL_FEATURE, "Special feature area"},
            {ExteriorType.EXTERIOR_STAIRWAY, "Stairway"}
        };
        #endregion
    }
}
