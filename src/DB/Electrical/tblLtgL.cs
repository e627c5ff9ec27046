/*
 * Buffers one row of tblLtgL, made up of five Int32 columns, read through the database connection
 * given to the constructor. First selects the table ordered by ixLtgL and loads the first row, and
 * Next loads the following ones. Both copy the values in through TransferData. No field here is
 * nullable, so a value that is not a boxed Int32, such as an empty column, leaves that field at
 * its previous value. That value is 0 only while reading the first row.
 */
using System;

namespace DorleRa.DB.Electrical
{
    /// <summary>
    /// Read-only record buffer for tblLtgL, in tblGlobalMemo's style (public, as the models take
    /// it); First and Next walk the table in ixLtgL order.
    /// </summary>
    public class tblLtgL
    {
        /// <summary>
        /// When this is null, First and Next return false and read nothing.
        /// </summary>
        private Jet64Lib.DBConnection database;
        private Int32 m_ixLtgL;
        private Int32 m_ixLtgS;
        private Int32 m_ixRoomL;
        private Int32 m_ixLtgGroup;
        private Int32 m_iExempt;
        /// <summary>
        /// All fields start at 0, which the getters return until First succeeds.
        /// </summary>
        public tblLtgL(Jet64Lib.DBConnection _db)
        {
            database = _db;
            m_ixLtgL = 0;
            m_ixLtgS = 0;
            m_ixRoomL = 0;
            m_ixLtgGroup = 0;
            m_iExempt = 0;
        }

        public bool First()
        {
            if (database != null)
            {
                // Sets the connection's current table and order, which Next relies on; a First
                // call by another buffer on the same connection replaces it.
                database.Table("tblLtgL", "ixLtgL");
                object oReturn;
                // False, as on an empty table, leaves the fields untouched.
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
                // Reads the row after the connection's current position; false at the end keeps
                // the last row.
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
                // Pairs of field name and value, so ix steps by 2 and the array must have even
                // length.
                for (int ix = 0; ix < recordArray.Length; ix += 2)
                {
                    // Non-string names are skipped and unknown names are ignored, so the column
                    // order does not matter.
                    if (recordArray[ix] is string)
                    {
                        string sFieldName = recordArray[ix] as string;
                        if (sFieldName == "ixLtgL")
                        {
                            // Only an exact boxed Int32 is taken. A DBNull or Int16 value keeps
                            // the earlier value, for example the ixLtgL of the previous row.
                            if (recordArray[ix + 1] is Int32)
                            {
                                m_ixLtgL = (Int32)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "ixLtgS")
                        {
                            if (recordArray[ix + 1] is Int32)
                            {
                                m_ixLtgS = (Int32)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "ixRoomL")
                        {
                            if (recordArray[ix + 1] is Int32)
                            {
                                m_ixRoomL = (Int32)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "ixLtgGroup")
                        {
                            if (recordArray[ix + 1] is Int32)
                            {
                                m_ixLtgGroup = (Int32)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "iExempt")
                        {
                            if (recordArray[ix + 1] is Int32)
                            {
                                m_iExempt = (Int32)recordArray[ix + 1];
                            }
                        }
                    }
                }
            }
        }

        public Int32 ixLtgL { get => m_ixLtgL; }

        public Int32 ixLtgS { get => m_ixLtgS; }

        /// <summary>
        /// Unlike tblLtgGroup.ixRoomL, this is not nullable, so an empty column shows up as 0 or as
        /// the previous row's value.
        /// </summary>
        public Int32 ixRoomL { get => m_ixRoomL; }

        public Int32 ixLtgGroup { get => m_ixLtgGroup; }

        /// <summary>
        /// The value comes straight from the column; nothing here interprets it.
        /// </summary>
        public Int32 iExempt { get => m_iExempt; }
    }
}
