using System;
using System.Collections.Generic;
using System.Linq;

namespace DorleRa.DB.Electrical
{
    /// <summary>
    /// Record buffer for tblRoomS, shaped like tblGlobalMemo (public, as the models take it); First
    /// and Next walk the table in ixRoomS order.
    /// </summary>
    public class tblRoomS
    {
        private Jet64Lib.DBConnection database;
        private Int32 m_ixRoomS;
        private string m_sName;
        private bool m_bAddNew;
        private bool m_bEdit;
        private int m_ixRoomSToEdit;
        private bool m_ixRoomSSet;
        private bool m_sNameSet;
        public tblRoomS(Jet64Lib.DBConnection _db)
        {
            database = _db;
            m_bAddNew = false;
            m_bEdit = false;
            m_ixRoomSToEdit = 0;
            m_ixRoomS = 0;
            m_sName = "";
            clearAllFields();
        }
        public bool Seek(int index)
        {
            if (database != null)
            {
                database.Table("tblRoomS", "ixRoomS");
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
                database.CloseTable("tblRoomS");
            }
        }

        public void SetCurrentIndex(string sIndex)
        {
            if (database != null)
            {
                database.Table("tblRoomS", sIndex);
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
            m_ixRoomSToEdit = m_ixRoomS;
            Update();
        }

        public void Delete()
        {
            if (database != null)
            {
                database.Table("tblRoomS", "ixRoomS");
                if (Seek(m_ixRoomS))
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
            if (m_ixRoomSSet)
            {
                data.Add("ixRoomS");
                data.Add(m_ixRoomS);
            }
            if (m_sNameSet)
            {
                data.Add("sName");
                data.Add(m_sName);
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
                if (database.Table("tblRoomS", "ixRoomS"))
                {
                    object oReturnData;
                    database.Append(ref oFieldData, false, out oReturnData);
                    TransferData(ref oReturnData);
                }
            }
            else if (m_bEdit)
            {
                if (Seek(m_ixRoomSToEdit))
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
            m_ixRoomSSet = false;
            m_sNameSet = false;
            m_ixRoomSToEdit = 0;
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
                        if (sFieldName == "ixRoomS")
                        {
                            if (recordArray[ix + 1] is Int32)
                            {
                                m_ixRoomS = (Int32)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "sName")
                        {
                            if (recordArray[ix + 1] is string)
                            {
                                m_sName = (string)recordArray[ix + 1];
                            }
                        }

                    }
                }
            }
            clearAllFields();
        }


        //This property is called to get the value stored in ixRoomS
        public Int32 ixRoomS { get => m_ixRoomS; set { m_ixRoomS = value; m_ixRoomSSet = true; } }

        //This property is called to get the value stored in sName
        public string sName { get => m_sName; set { m_sName = value; m_sNameSet = true; } }
    }
}
