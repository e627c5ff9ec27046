/*
 * Buffers one row of tblRoomL at a time through the database connection given to the constructor.
 * First selects the table ordered by ixRoomL and loads the first row, Next loads the following
 * ones, and TransferData copies each name/value pair into its field. The two keys and the number
 * keep their previous values when a column has the wrong type. The area and ceiling height are
 * nullable and become null in that case.
 */
using System;

namespace DorleRa.DB.Electrical
{
    /// <summary>
    /// Read-only record buffer for tblRoomL, in tblGlobalMemo's style (public, as the models take
    /// it); First and Next walk the table in ixRoomL order.
    /// </summary>
    public class tblRoomL
    {
        /// <summary>
        /// When this is null, First and Next return false and read nothing.
        /// </summary>
        private Jet64Lib.DBConnection database;
        private Int32 m_ixRoomL;
        private Int32 m_ixRoomS;
        private string m_sNumber;
        private double? m_dArea;
        private double? m_dCeilingHeight;
        /// <summary>
        /// Keys start at 0, the number at an empty string and the measurements at null until First
        /// succeeds.
        /// </summary>
        public tblRoomL(Jet64Lib.DBConnection _db)
        {
            database = _db;
            m_ixRoomL = 0;
            m_ixRoomS = 0;
            m_sNumber = "";
            m_dArea = null;
            m_dCeilingHeight = null;
        }

        public bool First()
        {
            if (database != null)
            {
                // Sets the connection's current table and order, which a First call on another
                // buffer sharing the connection replaces.
                database.Table("tblRoomL", "ixRoomL");
                object oReturn;
                // False, as on an empty table, leaves the initial or last values in place.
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
                // Reads past the connection's current record; the last row stays in the buffer at
                // the end.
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
            if (passedRecord is object[])
            {
                object[] recordArray = passedRecord as object[];
                // The array alternates field name and value, so it must have even length for ix +
                // 1 to stay in range.
                for (int ix = 0; ix < recordArray.Length; ix += 2)
                {
                    // Non-string names are skipped and unknown names are ignored.
                    if (recordArray[ix] is string)
                    {
                        string sFieldName = recordArray[ix] as string;
                        if (sFieldName == "ixRoomL")
                        {
                            if (recordArray[ix + 1] is Int32)
                            {
                                m_ixRoomL = (Int32)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "ixRoomS")
                        {
                            if (recordArray[ix + 1] is Int32)
                            {
                                m_ixRoomS = (Int32)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "sNumber")
                        {
                            // A null or non-string value keeps the previous number, so sNumber is
                            // never null.
                            if (recordArray[ix + 1] is string)
                            {
                                m_sNumber = (string)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "dArea")
                        {
                            // A null field (DBNull) reads as null.
                            m_dArea = recordArray[ix + 1] as double?;
                        }
                        else if (sFieldName == "dCeilingHeight")
                        {
                            // A null field (DBNull) reads as null.
                            m_dCeilingHeight = recordArray[ix + 1] as double?;
                        }
                    }
                }
            }
        }

        public Int32 ixRoomL { get => m_ixRoomL; }

        public Int32 ixRoomS { get => m_ixRoomS; }

        public string sNumber { get => m_sNumber; }

        /// <summary>
        /// Null when the row held no double, for example an empty area column.
        /// </summary>
        public double? dArea { get => m_dArea; }

        public double? dCeilingHeight { get => m_dCeilingHeight; }
    }
}
