/*
 * Buffers one row of tblRoomS, holding a key and a name, through the database connection given to
 * the constructor. First selects the table ordered by ixRoomS and loads the first row, and Next
 * moves on to each following row. Each row is copied in by TransferData, which keeps the previous
 * value of any field whose column has the wrong type.
 */
using System;

namespace DorleRa.DB.Electrical
{
    /// <summary>
    /// Read-only record buffer for tblRoomS, in tblGlobalMemo's style (public, as the models take
    /// it); First and Next walk the table in ixRoomS order.
    /// </summary>
    public class tblRoomS
    {
        /// <summary>
        /// When this is null, First and Next return false without reading.
        /// </summary>
        private Jet64Lib.DBConnection database;
        private Int32 m_ixRoomS;
        private string m_sName;
        /// <summary>
        /// Starts at 0 and an empty name until First succeeds.
        /// </summary>
        public tblRoomS(Jet64Lib.DBConnection _db)
        {
            database = _db;
            m_ixRoomS = 0;
            m_sName = "";
        }

        public bool First()
        {
            if (database != null)
            {
                // Sets the connection's current table and order; another buffer's First on the
                // same connection replaces them.
                database.Table("tblRoomS", "ixRoomS");
                object oReturn;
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
                // False at the end of the table keeps the last row in the buffer.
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
                // The array holds pairs of name and value, so ix steps by 2 and the length must be
                // even.
                for (int ix = 0; ix < recordArray.Length; ix += 2)
                {
                    if (recordArray[ix] is string)
                    {
                        string sFieldName = recordArray[ix] as string;
                        if (sFieldName == "ixRoomS")
                        {
                            // Only a boxed Int32 is taken; anything else keeps the previous key.
                            if (recordArray[ix + 1] is Int32)
                            {
                                m_ixRoomS = (Int32)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "sName")
                        {
                            // A null name keeps the previous text, so sName is never null.
                            if (recordArray[ix + 1] is string)
                            {
                                m_sName = (string)recordArray[ix + 1];
                            }
                        }
                    }
                }
            }
        }

        public Int32 ixRoomS { get => m_ixRoomS; }

        public string sName { get => m_sName; }
    }
}
