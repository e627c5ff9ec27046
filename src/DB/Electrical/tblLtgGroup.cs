/*
 * Holds one row of tblLtgGroup at a time, read through the database connection given to the
 * constructor. First selects the table ordered by ixLtgGroup and loads the first row. Next loads
 * each following row until the connection reports no more. Both copy the values in through
 * TransferData, which walks the name/value array that the connection returns. A non-nullable field
 * whose value has the wrong type keeps its previous value, while a nullable field becomes null.
 * Reusing the buffer across rows can therefore carry an Int32, bool or string over from an earlier
 * row.
 */
using System;

namespace DorleRa.DB.Electrical
{
    /// <summary>
    /// Read-only record buffer for tblLtgGroup, in tblGlobalMemo's style (public, as the models take
    /// it); First and Next walk the table in ixLtgGroup order.
    /// </summary>
    public class tblLtgGroup
    {
        /// <summary>
        /// When this is null, First and Next return false without reading anything.
        /// </summary>
        private Jet64Lib.DBConnection database;
        private Int32 m_ixLtgGroup;
        private string m_sName;
        private Int32 m_iNumber;
        /// <summary>
        /// Nullable, so an empty column or a non-Int32 value reads as null instead of keeping the
        /// previous row's value.
        /// </summary>
        private Int32? m_ixRoomL;
        private bool m_bSubtractAreaFromRoom;
        private double? m_dArea;
        private string m_sIlluminanceCategory;
        private double? m_dLightingPowerDensity;
        private double? m_dHeight;
        private double? m_dLength;
        private double? m_dMountingHeight;
        /// <summary>
        /// Starts at zero, empty strings, false and nulls; the getters return these until First
        /// succeeds.
        /// </summary>
        public tblLtgGroup(Jet64Lib.DBConnection _db)
        {
            database = _db;
            m_ixLtgGroup = 0;
            m_sName = "";
            m_iNumber = 0;
            m_ixRoomL = null;
            m_bSubtractAreaFromRoom = false;
            m_dArea = null;
            m_sIlluminanceCategory = "";
            m_dLightingPowerDensity = null;
            m_dHeight = null;
            m_dLength = null;
            m_dMountingHeight = null;
        }

        public bool First()
        {
            if (database != null)
            {
                // Table sets the connection's current table and order. Any other buffer that calls
                // First on the same connection moves it to another table, so Next is only
                // meaningful right after this buffer's own First.
                database.Table("tblLtgGroup", "ixLtgGroup");
                object oReturn;
                // MoveFirst hands back the record in oReturn. A false result, as on an empty
                // table, leaves every field at its last value.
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
                // Continues from the connection's current position. False at the end of the table
                // leaves the last row in the buffer.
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
            // Any value that is not an object[] is ignored, and the buffer keeps what it held.
            if (passedRecord is object[])
            {
                object[] recordArray = passedRecord as object[];
                // The array alternates field name and value, as [name0, value0, name1, value1, …],
                // so ix steps by 2. The length must be even, because ix + 1 is read for each name.
                for (int ix = 0; ix < recordArray.Length; ix += 2)
                {
                    // A pair whose name is not a string is skipped. Unknown names fall through
                    // every branch, so extra columns are ignored and the columns may come in any
                    // order.
                    if (recordArray[ix] is string)
                    {
                        string sFieldName = recordArray[ix] as string;
                        if (sFieldName == "ixLtgGroup")
                        {
                            // Only a value boxed exactly as Int32 matches. For example, a value
                            // boxed as Int16 or Int64 leaves m_ixLtgGroup unchanged.
                            if (recordArray[ix + 1] is Int32)
                            {
                                m_ixLtgGroup = (Int32)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "sName")
                        {
                            if (recordArray[ix + 1] is string)
                            {
                                m_sName = (string)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "iNumber")
                        {
                            if (recordArray[ix + 1] is Int32)
                            {
                                m_iNumber = (Int32)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "ixRoomL")
                        {
                            // A null field (DBNull) reads as null.
                            m_ixRoomL = recordArray[ix + 1] as Int32?;
                        }
                        else if (sFieldName == "bSubtractAreaFromRoom")
                        {
                            // A value that is not a boxed bool, such as an empty column, leaves
                            // the previous row's flag in place.
                            if (recordArray[ix + 1] is bool)
                            {
                                m_bSubtractAreaFromRoom = (bool)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "dArea")
                        {
                            // A null field (DBNull) reads as null.
                            m_dArea = recordArray[ix + 1] as double?;
                        }
                        else if (sFieldName == "sIlluminanceCategory")
                        {
                            // A null or non-string value keeps the previous string, so this field
                            // is never null.
                            if (recordArray[ix + 1] is string)
                            {
                                m_sIlluminanceCategory = (string)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "dLightingPowerDensity")
                        {
                            // A null field (DBNull) reads as null.
                            m_dLightingPowerDensity = recordArray[ix + 1] as double?;
                        }
                        else if (sFieldName == "dHeight")
                        {
                            // A null field (DBNull) reads as null.
                            m_dHeight = recordArray[ix + 1] as double?;
                        }
                        else if (sFieldName == "dLength")
                        {
                            // A null field (DBNull) reads as null.
                            m_dLength = recordArray[ix + 1] as double?;
                        }
                        else if (sFieldName == "dMountingHeight")
                        {
                            // A null field (DBNull) reads as null.
                            m_dMountingHeight = recordArray[ix + 1] as double?;
                        }
                    }
                }
            }
        }

        public Int32 ixLtgGroup { get => m_ixLtgGroup; }

        public string sName { get => m_sName; }

        public Int32 iNumber { get => m_iNumber; }

        /// <summary>
        /// Null when the row's ixRoomL was not a boxed Int32, for example an empty column.
        /// </summary>
        public Int32? ixRoomL { get => m_ixRoomL; }

        public bool bSubtractAreaFromRoom { get => m_bSubtractAreaFromRoom; }

        public double? dArea { get => m_dArea; }

        public string sIlluminanceCategory { get => m_sIlluminanceCategory; }

        public double? dLightingPowerDensity { get => m_dLightingPowerDensity; }

        public double? dHeight { get => m_dHeight; }

        public double? dLength { get => m_dLength; }

        public double? dMountingHeight { get => m_dMountingHeight; }
    }
}
