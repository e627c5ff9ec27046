/*
 * Declares the enumerations that classify lighting work: building and space types with
 * human-readable Description labels, and kinds of lighting technology. The System.ComponentModel
 * import supplies DescriptionAttribute, so the labels can be read through reflection instead of
 * from member names.
 */
using System.ComponentModel;

namespace DorleRa.Elec.Lighting
{
    public enum WholeBldgType
    {
        [Description("Office")]
        WHOLE_BUILDING_OFFICE
    }

    /// <summary>
    /// Members take implicit values from 0 (LONG_FLUOR) to 8 (OTHER_LIGHTING_TYPE), so inserting or
    /// reordering members changes any stored or cast numbers.
    /// </summary>
    public enum LightingType
    {
        LONG_FLUOR, COMP_FLUOR, HID,
        INCANDESCENT, HALOGEN, TRACK_LIGHTING,
        LED, INDUCTION, OTHER_LIGHTING_TYPE
    }

    /// <summary>
    /// Every member has an explicit, non-sequential integer value, so casting an int gives a named
    /// member only for these exact numbers, and reordering members leaves values unchanged.
    /// </summary>
    public enum IECC_2021
    {
        [Description("Bank")]
        ACTIVITY_BANK_ACTIVITY = 1018574931,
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
        [Description("Multifamily")]
        ACTIVITY_MULTIFAMILY = 2017177475,
        [Description("Office")]
        ACTIVITY_COMMON_OFFICE = 71688117,
        [Description("Religious Building")]
        ACTIVITY_COMMON_RELIGIOUS = 1088431874,
        [Description("Penitentiary")]
        ACTIVITY_LAW_PEN = 1225233917,
        [Description("School/University")]
        ACTIVITY_COMMON_SCHOOL = 524177726,
        [Description("Warehouse")]
        ACTIVITY_COMMON_WAREHOUSE = 755182305
    }
}
