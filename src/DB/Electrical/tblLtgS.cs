/*
 * Buffers one row of tblLtgS at a time through the database connection given to the constructor.
 * First selects the table ordered by ixLtgS and loads the first row, Next loads the following
 * rows, and TransferData copies each name/value pair into its field. The lamp, wattage and kVA
 * columns come in three slots. Slot 1 is a plain double that keeps its previous value when the
 * column holds no double. Slots 2 and 3 are nullable and become null in that case. Strings and the
 * bool likewise keep their previous values on a type mismatch.
 */
using System;

namespace DorleRa.DB.Electrical
{
    /// <summary>
    /// Read-only record buffer for tblLtgS, in tblGlobalMemo's style (public, as the models take
    /// it); First and Next walk the table in ixLtgS order.
    /// </summary>
    public class tblLtgS
    {
        /// <summary>
        /// When this is null, First and Next return false without reading.
        /// </summary>
        private Jet64Lib.DBConnection database;
        private Int32 m_ixLtgS;
        private string m_LF_KEY;
        private string m_sDescription;
        private string m_sShortDescription;
        private string m_sFixtureType;
        private bool m_bExempt;
        /// <summary>
        /// Not nullable, unlike NO_LAMP2 and NO_LAMP3; an empty column leaves the value from the
        /// previous row, or 0.0 on the first row.
        /// </summary>
        private double m_NO_LAMP1;
        private double? m_NO_LAMP2;
        private double? m_NO_LAMP3;
        /// <summary>
        /// Same rule as NO_LAMP1: only a boxed double replaces it.
        /// </summary>
        private double m_WATTS_LAMP1;
        private double? m_WATTS_LAMP2;
        private double? m_WATTS_LAMP3;
        /// <summary>
        /// Only one ballast column is read, and it follows the string rule: a null keeps the
        /// previous text.
        /// </summary>
        private string m_BALLAST1;
        private double? m_dEnergyWatts;
        /// <summary>
        /// Same rule as NO_LAMP1 and WATTS_LAMP1: only a boxed double replaces it.
        /// </summary>
        private double m_KVA1;
        private double? m_KVA2;
        private double? m_KVA3;
        /// <summary>
        /// Slot-1 numbers start at 0.0 and slot-2 and slot-3 numbers start at null, which the
        /// getters return until First succeeds.
        /// </summary>
        public tblLtgS(Jet64Lib.DBConnection _db)
        {
            database = _db;
            m_ixLtgS = 0;
            m_LF_KEY = "";
            m_sDescription = "";
            m_sShortDescription = "";
            m_sFixtureType = "";
            m_bExempt = false;
            m_NO_LAMP1 = 0.0;
            m_NO_LAMP2 = null;
            m_NO_LAMP3 = null;
            m_WATTS_LAMP1 = 0.0;
            m_WATTS_LAMP2 = null;
            m_WATTS_LAMP3 = null;
            m_BALLAST1 = "";
            m_dEnergyWatts = null;
            m_KVA1 = 0.0;
            m_KVA2 = null;
            m_KVA3 = null;
        }

        public bool First()
        {
            if (database != null)
            {
                // Table sets the connection's current table and order. Another buffer's First on
                // the same connection moves it away, so Next must follow this buffer's First.
                database.Table("tblLtgS", "ixLtgS");
                object oReturn;
                // False, as on an empty table, leaves every field at its initial or last value.
                if (database.MoveFirst(out oReturn))
                {
                    TransferData(ref oReturn);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves on from the current record of the current table, so First must come first.
        /// </summary>
        public bool Next()
        {
            if (database != null)
            {
                object oReturn;
                // Moves past the connection's current record; false at the end keeps the last row
                // in the buffer.
                if (database.MoveNext(out oReturn))
                {
                    TransferData(ref oReturn);
                    return true;
                }
            }
            return false;
        }

        private void TransferData(ref object passedRecord)
        {
            // A record that is not an object[] is ignored.
            if (passedRecord is object[])
            {
                object[] recordArray = passedRecord as object[];
                // The array holds name, value, name, value, …; ix steps by 2, and the array must
                // have even length because ix + 1 is read.
                for (int ix = 0; ix < recordArray.Length; ix += 2)
                {
                    // Non-string names are skipped, and unmatched names fall through the chain, so
                    // the columns may arrive in any order.
                    if (recordArray[ix] is string)
                    {
                        string sFieldName = recordArray[ix] as string;
                        if (sFieldName == "ixLtgS")
                        {
                            if (recordArray[ix + 1] is Int32)
                            {
                                m_ixLtgS = (Int32)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "LF_KEY")
                        {
                            if (recordArray[ix + 1] is string)
                            {
                                m_LF_KEY = (string)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "sDescription")
                        {
                            if (recordArray[ix + 1] is string)
                            {
                                m_sDescription = (string)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "sShortDescription")
                        {
                            if (recordArray[ix + 1] is string)
                            {
                                m_sShortDescription = (string)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "sFixtureType")
                        {
                            if (recordArray[ix + 1] is string)
                            {
                                m_sFixtureType = (string)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "bExempt")
                        {
                            if (recordArray[ix + 1] is bool)
                            {
                                m_bExempt = (bool)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "NO_LAMP1")
                        {
                            // Only a value boxed exactly as double matches. For example, a float 2
                            // or an Int32 2 leaves m_NO_LAMP1 at its previous value.
                            if (recordArray[ix + 1] is double)
                            {
                                m_NO_LAMP1 = (double)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "NO_LAMP2")
                        {
                            // A null field (DBNull) reads as null.
                            m_NO_LAMP2 = recordArray[ix + 1] as double?;
                        }
                        else if (sFieldName == "NO_LAMP3")
                        {
                            // A null field (DBNull) reads as null.
                            m_NO_LAMP3 = recordArray[ix + 1] as double?;
                        }
                        else if (sFieldName == "WATTS_LAMP1")
                        {
                            if (recordArray[ix + 1] is double)
                            {
                                m_WATTS_LAMP1 = (double)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "WATTS_LAMP2")
                        {
                            // A null field (DBNull) reads as null.
                            m_WATTS_LAMP2 = recordArray[ix + 1] as double?;
                        }
                        else if (sFieldName == "WATTS_LAMP3")
                        {
                            // A null field (DBNull) reads as null.
                            m_WATTS_LAMP3 = recordArray[ix + 1] as double?;
                        }
                        else if (sFieldName == "BALLAST1")
                        {
                            if (recordArray[ix + 1] is string)
                            {
                                m_BALLAST1 = (string)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "dEnergyWatts")
                        {
                            // A null field (DBNull) reads as null.
                            m_dEnergyWatts = recordArray[ix + 1] as double?;
                        }
                        else if (sFieldName == "KVA1")
                        {
                            // Same exact-double test as the other slot-1 columns.
                            if (recordArray[ix + 1] is double)
                            {
                                m_KVA1 = (double)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "KVA2")
                        {
                            // A null field (DBNull) reads as null.
                            m_KVA2 = recordArray[ix + 1] as double?;
                        }
                        else if (sFieldName == "KVA3")
                        {
                            // A null field (DBNull) reads as null.
                            m_KVA3 = recordArray[ix + 1] as double?;
                        }
                    }
                }
            }
        }

        public Int32 ixLtgS { get => m_ixLtgS; }

        public string LF_KEY { get => m_LF_KEY; }

        public string sDescription { get => m_sDescription; }

        public string sShortDescription { get => m_sShortDescription; }

        public string sFixtureType { get => m_sFixtureType; }

        public bool bExempt { get => m_bExempt; }

        /// <summary>
        /// Never null; 0.0 until a row supplies a double.
        /// </summary>
        public double NO_LAMP1 { get => m_NO_LAMP1; }

        /// <summary>
        /// Null when the column was empty or not a double; there is no fallback to slot 1.
        /// </summary>
        public double? NO_LAMP2 { get => m_NO_LAMP2; }

        public double? NO_LAMP3 { get => m_NO_LAMP3; }

        public double WATTS_LAMP1 { get => m_WATTS_LAMP1; }

        public double? WATTS_LAMP2 { get => m_WATTS_LAMP2; }

        public double? WATTS_LAMP3 { get => m_WATTS_LAMP3; }

        public string BALLAST1 { get => m_BALLAST1; }

        /// <summary>
        /// Null when the row held no double for this column.
        /// </summary>
        public double? dEnergyWatts { get => m_dEnergyWatts; }

        public double KVA1 { get => m_KVA1; }

        /// <summary>
        /// Slots 2 and 3 follow the same rule: null when the column held no double.
        /// </summary>
        public double? KVA2 { get => m_KVA2; }

        public double? KVA3 { get => m_KVA3; }
    }
}
