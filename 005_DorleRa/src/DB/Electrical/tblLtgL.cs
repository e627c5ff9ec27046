using System;
using System.Collections.Generic;
using System.Linq;

namespace DorleRa.DB.Electrical
{
    /// <summary>
    /// Record buffer for tblLtgL, shaped like tblGlobalMemo (public, as the models take it); First
    /// and Next walk the table in ixLtgL order.
    /// </summary>
    public class tblLtgL
    {
        private Jet64Lib.DBConnection database;
        private Int32 m_ixLtgL;
        private Int32 m_ixLtgS;
        private Int32 m_ixRoomL;
        private Int32 m_ixLtgGroup;
        private Int32 m_iExempt;
        private bool m_bAddNew;
        private bool m_bEdit;
        private int m_ixLtgLToEdit;
        private bool m_ixLtgLSet;
        private bool m_ixLtgSSet;
        private bool m_ixRoomLSet;
        private bool m_ixLtgGroupSet;
        private bool m_iExemptSet;
        public tblLtgL(Jet64Lib.DBConnection _db)
        {
            database = _db;
            m_bAddNew = false;
            m_bEdit = false;
            m_ixLtgLToEdit = 0;
            m_ixLtgL = 0;
            m_ixLtgS = 0;
            m_ixRoomL = 0;
            m_ixLtgGroup = 0;
            m_iExempt = 0;
            clearAllFields();
        }
        public bool Seek(int index)
        {
            if (database != null)
            {
                database.Table("tblLtgL", "ixLtgL");
                object obIndex = index; //box value type
                object oReturn;
                if (database.Seek(ref obIndex, out oReturn))
                {
                    TransferData(ref oReturn);
                    return true;
                }
            }
            return false;
        }

        public bool First()
        {
            if (database != null)
            {
                database.Table("tblLtgL", "ixLtgL");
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
                if (database.MoveNext(out oReturn))
                {
                    TransferData(ref oReturn);
                    return true;
                }
            }
            return false;
        }
        public void Close()
        {
            if (database != null)
            {
                database.CloseTable("tblLtgL");
            }
        }

        public void SetCurrentIndex(string sIndex)
        {
            if (database != null)
            {
                database.Table("tblLtgL", sIndex);
            }
        }
        public void AddNew()
        {
            m_bAddNew = true;
            m_bEdit = false;
            Update();
        }

        public void Edit()
        {
            m_bAddNew = false;
            m_bEdit = true;
            m_ixLtgLToEdit = m_ixLtgL;
            Update();
        }

        public void Delete()
        {
            if (database != null)
            {
                database.Table("tblLtgL", "ixLtgL");
                if (Seek(m_ixLtgL))
                {
                    database.Delete();
                }
            }
        }

        private void Update()
        {
            if (database == null)
            {
                return;
            }
            IList<object> data = new List<object>();
            //transfer the values to the arguments array
            if (m_ixLtgLSet)
            {
                data.Add("ixLtgL");
                data.Add(m_ixLtgL);
            }
            if (m_ixLtgSSet)
            {
                data.Add("ixLtgS");
                data.Add(m_ixLtgS);
            }
            if (m_ixRoomLSet)
            {
                data.Add("ixRoomL");
                data.Add(m_ixRoomL);
            }
            if (m_ixLtgGroupSet)
            {
                data.Add("ixLtgGroup");
                data.Add(m_ixLtgGroup);
            }
            if (m_iExemptSet)
            {
                data.Add("iExempt");
                data.Add(m_iExempt);
            }

            int ixNumberFields = data.Count;
            if (ixNumberFields == 0)
            {
                return;
            }


            object[] fieldData = new object[ixNumberFields];

            int ix = 0;
            foreach (object ob in data)
            {
                fieldData[ix] = ob;
                ix = ix + 1;
            }

            object oFieldData = fieldData;

            if (m_bAddNew)
            {
                if (database.Table("tblLtgL", "ixLtgL"))
                {
                    object oReturnData;
                    database.Append(ref oFieldData, false, out oReturnData);
                    TransferData(ref oReturnData);
                }
            }
            else if (m_bEdit)
            {
                if (Seek(m_ixLtgLToEdit))
                {
                    object oReturnData;
                    database.Replace(ref oFieldData, out oReturnData);

                    TransferData(ref oReturnData);
                }
            }
            m_bAddNew = false;
            m_bEdit = false;
            clearAllFields();
        }

        private void clearAllFields()
        {
            m_ixLtgLSet = false;
            m_ixLtgSSet = false;
            m_ixRoomLSet = false;
            m_ixLtgGroupSet = false;
            m_iExemptSet = false;
            m_ixLtgLToEdit = 0;
        }

        private void TransferData(ref object passedRecord)
        {
            if (passedRecord is object[])
            {
                object[] recordArray = passedRecord as object[];
                for (int ix = 0; ix < recordArray.Length; ix += 2)
                {
                    if (recordArray[ix] is string)
                    {
                        string sFieldName = recordArray[ix] as string;
                        if (sFieldName == "ixLtgL")
                        {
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
            clearAllFields();
        }


        //This property is called to get the value stored in ixLtgL
        public Int32 ixLtgL { get => m_ixLtgL; set { m_ixLtgL = value; m_ixLtgLSet = true; } }

        //This property is called to get the value stored in ixLtgS
        public Int32 ixLtgS { get => m_ixLtgS; set { m_ixLtgS = value; m_ixLtgSSet = true; } }

        //This property is called to get the value stored in ixRoomL
        public Int32 ixRoomL { get => m_ixRoomL; set { m_ixRoomL = value; m_ixRoomLSet = true; } }

        //This property is called to get the value stored in ixLtgGroup
        public Int32 ixLtgGroup { get => m_ixLtgGroup; set { m_ixLtgGroup = value; m_ixLtgGroupSet = true; } }

        //This property is called to get the value stored in iExempt
        public Int32 iExempt { get => m_iExempt; set { m_iExempt = value; m_iExemptSet = true; } }
    }
}
