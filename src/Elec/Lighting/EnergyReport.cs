/*
 * Declares the value sets for lighting energy reporting: project options such as building use,
 * construction type, code year and export file type, the exterior lighting zone and area kinds,
 * and three separate activity lists. ExteriorType and the activity enums carry Description
 * attributes holding display text, which reflection-based lookups can read instead of the member
 * name. The numbering differs from enum to enum: some values are explicit, some implicit and one
 * set is large and non-sequential. A given member name or description can therefore stand for
 * different numbers in different enums.
 */
using System.Diagnostics;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using static System.Net.Mime.MediaTypeNames;
using Autodesk.AutoCAD.Runtime;

namespace DorleRa.Elec.Lighting
{
    // ---- Project-level enums ----

    public enum BuildingUseType
    {
        /// <summary>
        /// Explicit values 0 and 1, so a stored number keeps its meaning even if these members are
        /// reordered.
        /// </summary>
        ACTIVITY = 0,
        WHOLE_BLDG = 1
    }

    /// <summary>
    /// Like BuildingUseType, two explicit values; an unset field of this type reads as RESIDENTIAL,
    /// because that member is 0.
    /// </summary>
    public enum ConstructionType
    {
        RESIDENTIAL = 0,
        NON_RESIDENTIAL = 1
    }

    /// <summary>
    /// The only member is 0, so default(AllowanceType) and every unassigned field already equal
    /// ALLOWANCE_NONE.
    /// </summary>
    public enum AllowanceType
    {
        ALLOWANCE_NONE = 0
    }

    /// <summary>
    /// CXL is 0 and therefore the default when nothing is chosen; only the two listed numbers are
    /// defined members.
    /// </summary>
    public enum COMcheckFileType
    {
        CXL = 0,
        XML = 1
    }

    /// <summary>
    /// Numbers rise with the year in the name, so a numeric comparison such as year &gt;=
    /// CEZ_IECC2018 orders them from 2015 to 2021.
    /// </summary>
    public enum CodeYear
    {
        CEZ_IECC2015 = 0,
        CEZ_IECC2018 = 1,
        CEZ_IECC2021 = 2
    }

    public enum ExteriorLightingZoneType
    {
        /// <summary>
        /// Zero is the default, so an unassigned zone reads as EXT_ZONE_UNSPECIFIED; casting 1 or 2
        /// to this type produces a value that Enum.IsDefined rejects.
        /// </summary>
        EXT_ZONE_UNSPECIFIED = 0,
        /// <summary>
        /// Values are explicit and not consecutive; keep them as written if stored or exchanged
        /// numerically.
        /// </summary>
        EXT_ZONE_OTHER = 3
    }

   
    /// <summary>
    /// Values are set explicitly from 0 to 18; Description gives the display text, so changing a
    /// number changes what stored data means.
    /// </summary>
    public enum ExteriorType
    {
        /// <summary>
        /// Each description is distinct within this enum, so a reverse lookup from display text
        /// back to a member finds one match.
        /// </summary>
        [Description("ATM/Night depository location")]
        EXTERIOR_ATM_NIGHT_DEPOSIT = 0,

        [Description("Drive-up windows/doors")]
        EXTERIOR_DRIVE_UP_WINDOW = 1,

        [Description("Driveway")]
        EXTERIOR_DRIVEWAY = 2,

        [Description("Emergency services, loading area")]
        EXTERIOR_EMERGENCY_SERVICES = 3,

        [Description("Entry canopy")]
        EXTERIOR_ENTRY_CANOPY = 4,

        [Description("Free standing/attached sales canopy")]
        EXTERIOR_SALES_CANOPY = 5,

        [Description("Guarded facility, entrance/inspection area")]
        EXTERIOR_GUARDED_FACILITY = 6,

        [Description("Illuminated area of facade wall or surface")]
        EXTERIOR_ILLUMINATED_AREA_WALL = 7,

        [Description("Illuminated length of facade wall or surface")]
        EXTERIOR_ILLUMINATED_LENGTH_WALL = 8,

        [Description("Main entry")]
        EXTERIOR_MAIN_ENTRY = 9,

        [Description("Other door (not main entry)")]
        EXTERIOR_OTHER_ENTRY = 10,

        [Description("Outdoor sales area/lot")]
        EXTERIOR_OUTDOOR_SALES = 11,

        [Description("Parking area")]
        EXTERIOR_PARKING_AREA = 12,

        [Description("Parking near 24-hour retail entrance")]
        EXTERIOR_PARKING_NEAR_24_HOUR_RETAIL = 13,

        [Description("Plaza area")]
        EXTERIOR_PLAZA_AREA = 14,

        [Description("Pedestrian tunnel")]
        EXTERIOR_PEDESTRIAN_TUNNEL = 15,

        [Description("Sales lot street frontage")]
        EXTERIOR_SALES_LOT_STREET_FRONTAGE = 16,

        [Description("Special feature area")]
        EXTERIOR_SPECIAL_FEATURE = 17,

        /// <summary>
        /// The highest value is 18, giving 19 members; a new member appended after it would need
        /// the explicit value 19 to keep the pattern.
        /// </summary>
        [Description("Stairway")]
        EXTERIOR_STAIRWAY = 18
    }

    // ---- Lighting activity enums ----

    public enum ActivityType
    {
        /// <summary>
        /// Only the first value is explicit; each later member takes the previous value plus one,
        /// so ACTIVITY_COMMON_AUDIENCE_AREA is 1 and ACTIVITY_COMMON_OFFICE_ENCLOSED is 15, and
        /// inserting a member mid-list renumbers everything after it.
        /// </summary>
        [Description("Common Space Types: Audience Seating Area - Other")]
        ACTIVITY_COMMON_AUDIENCE_AREA_OTHER = 0,

        [Description("Common Space Types: Auditorium Seating Area")]
        ACTIVITY_COMMON_AUDIENCE_AREA,

        [Description("Common Space Types: Classroom/Lecture/Training")]
        ACTIVITY_COMMON_LECTURE_HALL,

        [Description("Common Space Types: Computer Room")]
        ACTIVITY_COMMON_COMPUTER_ROOM,

        [Description("Common Space Types: Copy/Print Room")]
        ACTIVITY_COMMON_COPY_PRINT_ROOM,

        [Description("Common Space Types: Dining Area - General")]
        ACTIVITY_COMMON_DINING_GENERAL,

        [Description("Common Space Types: Family Restaurant")]
        ACTIVITY_COMMON_DINING_RESTAURANT,

        [Description("Common Space Types: Cafeteria/Fast Food")]
        ACTIVITY_COMMON_DINING_CAFETERIA_FAST_FOOR,

        [Description("Common Space Types: Guest Room")]
        ACTIVITY_COMMON_GUEST_ROOM,

        [Description("Common Space Types: General Seating Area")]
        ACTIVITY_COMMON_GENERAL_SEATING_AREA,

        [Description("Common Space Types: Food Preparation")]
        ACTIVITY_COMMON_FOOD_PREP,

        [Description("Common Space Types: Laboratory for Classrooms")]
        ACTIVITY_COMMON_LABORATORY_CLASSROOM,

        [Description("Common Space Types: Laundry/Washing Area")]
        ACTIVITY_COMMON_LAUNDRY_WASH_AREA,

        [Description("Common Space Types: Loading Dock")]
        ACTIVITY_COMMON_LOADING_DOCK,

        [Description("Common Space Types: Lounge/Breakroom")]
        ACTIVITY_COMMON_LOUNGE,

        [Description("Common Space Types: Office - Enclosed")]
        ACTIVITY_COMMON_OFFICE_ENCLOSED,

        /// <summary>
        /// Counting from 0 at the top, this member is 16; ACTIVITY_COMMON_OFFICE_OPEN in
        /// ActivityType2012 is 19, so a plain cast between the two enums maps by number and lands
        /// on a different space.
        /// </summary>
        [Description("Common Space Types: Office - Open Plan")]
        ACTIVITY_COMMON_OFFICE_OPEN,

        [Description("Common Space Types: Restrooms")]
        ACTIVITY_COMMON_RESTROOM,

        [Description("Common Space Types: Lobby")]
        ACTIVITY_COMMON_LOBBY,

        /// <summary>
        /// The description "Common Space Types: Stairway" also appears in ActivityType2012, so the
        /// text alone does not tell which enum a value came from.
        /// </summary>
        [Description("Common Space Types: Stairway")]
        ACTIVITY_COMMON_STAIRS,

        [Description("Common Space Types: Storage")]
        ACTIVITY_COMMON_STORAGE,

        /// <summary>
        /// Last implicit value, 21.
        /// </summary>
        [Description("Common Space Types: Workshop")]
        ACTIVITY_COMMON_WORKSHOP
    }

    /// <summary>
    /// Implicit numbering from 0 again; ACTIVITY_INVALID_USE is last and has an empty description,
    /// so code reading descriptions must allow an empty result.
    /// </summary>
    public enum ActivityType2012
    {
        /// <summary>
        /// ACTIVITY_AUTO_REPAIR is 0 here but 784140485 in ActivityType2009, so converting between
        /// these enums must go through the member name, for example Enum.Parse on ToString(), not
        /// through the number.
        /// </summary>
        [Description("Automotive: Service/repair")]
        ACTIVITY_AUTO_REPAIR = 0,

        /// <summary>
        /// The trailing space in this description is part of the text any comparison or display
        /// receives.
        /// </summary>
        [Description("Bank/Office: Banking Activity Area ")]
        ACTIVITY_BANK_ACTIVITY,

        [Description("Common Space Types: For auditorium")]
        ACTIVITY_COMMON_AUDITORIUM,

        [Description("Dormitory: Living quarters")]
        ACTIVITY_COMMON_DORM,

        [Description("Common Space Types: For performing arts theater")]
        ACTIVITY_COMMON_THEATER,

        /// <summary>
        /// Implicit value 5, against 2 for the same name in ActivityType; the same
        /// name-versus-number mismatch holds for most members shared with that enum.
        /// </summary>
        [Description("Common Space Types: Classroom / Lecture / Training")]
        ACTIVITY_COMMON_LECTURE_HALL,

        [Description("Common Space Types: Conference / Meeting / Multipurpose")]
        ACTIVITY_COMMON_CONFERENCE_HALL,

        [Description("Common Space Types: Corridor / Transition")]
        ACTIVITY_COMMON_CORRIDOR,

        [Description("Common Space Types: Bar/lounge/leisure dining")]
        ACTIVITY_COMMON_DINING_BAR,

        /// <summary>
        /// Value 9 here; ACTIVITY_COMMON_DINING_RESTAURANT is 6 in ActivityType.
        /// </summary>
        [Description("Common Space Types: Family dining area")]
        ACTIVITY_COMMON_DINING_RESTAURANT,

        [Description("Common Space Types: Electrical/mechanical")]
        ACTIVITY_COMMON_ELECTRICAL_MECHANICAL,

        [Description("Common Space Types: Food preparation")]
        ACTIVITY_COMMON_FOOD_PREP,

        [Description("Muti-Family Dwelling")]
        ACTIVITY_MULTI_FAMILY,

        [Description("Common Space Types: Library")]
        ACTIVITY_COMMON_LIBRARY,

        [Description("Common Space Types: Lobby")]
        ACTIVITY_COMMON_LOBBY,

        [Description("Common Space Types: Laboratory for medical/industrial/research")]
        ACTIVITY_COMMON_LABORATORY_MED,

        [Description("Common Space Types: Locker room")]
        ACTIVITY_COMMON_LOCKER_ROOM,

        [Description("Common Space Types: Lounge recreation")]
        ACTIVITY_COMMON_LOUNGE,

        [Description("Common Space Types: Office - Enclosed")]
        ACTIVITY_COMMON_OFFICE_ENCLOSED,

        [Description("Common Space Types: Office - Open plan")]
        ACTIVITY_COMMON_OFFICE_OPEN,

        [Description("Common Space Types: Restroom")]
        ACTIVITY_COMMON_RESTROOM,

        /// <summary>
        /// Counting from 0 at the top, this member is 21, the number ACTIVITY_COMMON_WORKSHOP has
        /// in ActivityType.
        /// </summary>
        [Description("Parking Garage")]
        ACTIVITY_PARKING_GARAGE_AREA,

        [Description("Common Space Types: Sales area")]
        ACTIVITY_COMMON_SALES,

        [Description("Common Space Types: Stairway")]
        ACTIVITY_COMMON_STAIRS,

        [Description("Common Space Types: Storage")]
        ACTIVITY_COMMON_STORAGE,

        [Description("Common Space Types: Workshop")]
        ACTIVITY_COMMON_WORKSHOP,

        [Description("Common Space Types: Hospital")]
        ACTIVITY_COMMON_HOSPITAL,

        /// <summary>
        /// Implicit value 27, the highest in this enum; a member added after it would become 28.
        /// </summary>
        [Description("")]
        ACTIVITY_INVALID_USE
    }

    /// <summary>
    /// These members have fixed, non-sequential values; keep each exactly as written, because
    /// reordering here does not change them but editing a number does.
    /// </summary>
    public enum ActivityType2009
    {
        /// <summary>
        /// No member here is 0, so default(ActivityType2009), meaning any unassigned field, matches
        /// no member and has no description.
        /// </summary>
        [Description("Automotive Facility")]
        ACTIVITY_AUTO_REPAIR = 784140485,

        [Description("Convention Center")]
        ACTIVITY_COMMON_CONFERENCE_HALL = 1164202561,

        [Description("Court House")]
        ACTIVITY_LAW_COURTHOUSE = 406308032,

        [Description("Dining: Bar Lounge/Leisure")]
        ACTIVITY_FOOD_LOUNGE = 1161737796,

        [Description("Dining: Cafeteria/Fast Food")]
        ACTIVITY_FOOD_CAFETERIA = 304902180,

        [Description("Dormitory")]
        ACTIVITY_COMMON_DORM = 1101865257,

        [Description("Exercise Center")]
        ACTIVITY_GYM_EXERCISE = 473329801,

        [Description("Hospital")]
        ACTIVITY_COMMON_HOSPITAL = 1103161827,

        [Description("Hotel")]
        ACTIVITY_COMMON_HOTEL = 1068435731,

        [Description("Manufacturing Facility")]
        ACTIVITY_COMMON_MANUFACTURING = 1369068030,

        [Description("Motel")]
        ACTIVITY_COMMON_MOTEL = 746431804,

        /// <summary>
        /// The largest value in the set, still below int.MaxValue (2147483647), so all values fit
        /// the default int underlying type.
        /// </summary>
        [Description("Multifamily")]
        ACTIVITY_MULTIFAMILY = 2017177475,

        /// <summary>
        /// The smallest value in the set; numeric order here follows neither declaration order nor
        /// alphabetical order, so sorting by value reorders the list.
        /// </summary>
        [Description("Office")]
        ACTIVITY_COMMON_OFFICE = 71688117,

        [Description("Religious Building")]
        ACTIVITY_COMMON_RELIGIOUS = 1088431874,

        [Description("Penitentiary")]
        ACTIVITY_LAW_PEN = 1225233917,

        [Description("School/University")]
        ACTIVITY_COMMON_SCHOOL = 524177726,

        /// <summary>
        /// ACTIVITY_COMMON_WAREHOUSE has no counterpart name in ActivityType2012, so a name-based
        /// conversion from this member into that enum finds no match.
        /// </summary>
        [Description("Warehouse")]
        ACTIVITY_COMMON_WAREHOUSE = 755182305
    }
}
