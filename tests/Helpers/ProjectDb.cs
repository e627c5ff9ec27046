/*
 * Builds an empty DataSet with one table per spec string and writes it, schema included, to
 * project.db in the given folder. Each spec is a table name followed by its column names. A
 * column's type comes from its name; a trailing '?' only decides whether the column gets a
 * default.
 */
using System;
using System.Data;
using System.IO;

namespace DorleRa.Tests.Helpers
{
    /// <summary>
    /// Writes an empty project database (the tables the code reads, typed columns) in the Jet64Lib
    /// stand-in's file format. A '?' column may be null; the others default to 0, "" or false.
    /// </summary>
    public static class ProjectDb
    {
        /// <summary>
        /// An s prefix, LF_KEY and BALLAST1 give strings, an i prefix gives int and a b prefix
        /// gives bool; every other name is double.
        /// </summary>
        private static readonly string[] Tables =
        {
            "tblGlobalMemo ixGlobalMemo sKey sText",
            "tblRoomS ixRoomS sName",
            "tblRoomL ixRoomL ixRoomS sNumber dArea? dCeilingHeight?",
            "tblLtgS ixLtgS LF_KEY sDescription sShortDescription sFixtureType bExempt NO_LAMP1 NO_LAMP2? NO_LAMP3? "
                + "WATTS_LAMP1 WATTS_LAMP2? WATTS_LAMP3? BALLAST1 dEnergyWatts? KVA1 KVA2? KVA3?",
            "tblLtgL ixLtgL ixLtgS ixRoomL ixLtgGroup iExempt",
            "tblLtgGroup ixLtgGroup sName iNumber ixRoomL? bSubtractAreaFromRoom dArea? sIlluminanceCategory "
                + "dLightingPowerDensity? dHeight? dLength? dMountingHeight?",
        };

        public static string Create(string folder)
        {
            var ds = new DataSet("project");
            foreach (string spec in Tables)
            {
                string[] names = spec.Split(' ');
                DataTable table = ds.Tables.Add(names[0]);
                for (int ix = 1; ix < names.Length; ix++)
                {
                    string name = names[ix].TrimEnd('?');
                    // For example, ixLtgS and iExempt start with i and are int, bExempt is bool,
                    // and NO_LAMP1 and KVA1 match no rule and are double.
                    Type type = name.StartsWith("s") || name == "LF_KEY" || name == "BALLAST1" ? typeof(string)
                        : name.StartsWith("i") ? typeof(int) : name.StartsWith("b") ? typeof(bool) : typeof(double);
                    DataColumn column = table.Columns.Add(name, type);
                    if (!names[ix].EndsWith("?"))
                    {
                        // Activator.CreateInstance gives 0 or false for the value types; string
                        // has no parameterless constructor, so its default is set to empty
                        // directly.
                        column.DefaultValue = type == typeof(string) ? "" : Activator.CreateInstance(type);
                    }
                }
            }
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "project.db");
            // WriteSchema stores the column types and defaults with the data, so the file reads
            // back typed.
            ds.WriteXml(path, XmlWriteMode.WriteSchema);
            return path;
        }
    }
}
