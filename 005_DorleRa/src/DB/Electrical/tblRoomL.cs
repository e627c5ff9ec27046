using System;
using System.Collections.Generic;
using System.Linq;

namespace DorleRa.DB.Electrical
{
    /// <summary>
    /// Record buffer for tblRoomL, shaped like tblGlobalMemo (public, as the models take it); First
    /// and Next walk the table in ixRoomL order.
    /// </summary>
    public class tblRoomL
    {
        private Jet64Lib.DBConnection database;
        private Int32 m_ixRoomL;
        private Int32 m_ixRoomS;
        private string m_sNumber;
        private double? m_dArea;
        private double? m_dCeilingHeight;
        private bool m_bAddNew;
        private bool m_bEdit;
        private int m_ixRoomLToEdit;
        private bool m_ixRoomLSet;
        private bool m_ixRoomSSet;
        private bool m_sNumberSet;
        private bool m_dAreaSet;
        private bool m_dCeilingHeightSet;
        public tblRoomL(Jet64Lib.DBConnection _db)
        {
            database = _db;
            m_bAddNew = false;
            m_bEdit = false;
            m_ixRoomLToEdit = 0;
            m_ixRoomL = 0;
            m_ixRoomS = 0;
            m_sNumber = "";
            m_dArea = null;
            m_dCeilingHeight = null;
            clearAllFields();
        }
        public bool Seek(int index)
        {
            if (database != null)
            {
                database.Table("tblRoomL", "ixRoomL");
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
                database.Table("tblRoomL", "ixRoomL");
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
                database.CloseTable("tblRoomL");
            }
        }

        public void SetCurrentIndex(string sIndex)
        {
            if (database != null)
            {
                database.Table("tblRoomL", sIndex);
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
            m_ixRoomLToEdit = m_ixRoomL;
            Update();
        }

        public void Delete()
        {
            if (database != null)
            {
                database.Table("tblRoomL", "ixRoomL");
                if (Seek(m_ixRoomL))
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
            if (m_ixRoomLSet)
            {
                data.Add("ixRoomL");
                data.Add(m_ixRoomL);
            }
            if (m_ixRoomSSet)
            {
                data.Add("ixRoomS");
                data.Add(m_ixRoomS);
            }
            if (m_sNumberSet)
            {
                data.Add("sNumber");
                data.Add(m_sNumber);
            }
            if (m_dAreaSet)
            {
                data.Add("dArea");
                data.Add(m_dArea);
            }
            if (m_dCeilingHeightSet)
            {
                data.Add("dCeilingHeight");
                data.Add(m_dCeilingHeight);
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
                if (database.Table("tblRoomL", "ixRoomL"))
                {
                    object oReturnData;
                    database.Append(ref oFieldData, false, out oReturnData);
                    TransferData(ref oReturnData);
                }
            }
            else if (m_bEdit)
            {
                if (Seek(m_ixRoomLToEdit))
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
            m_ixRoomLSet = false;
            m_ixRoomSSet = false;
            m_sNumberSet = false;
            m_dAreaSet = false;
            m_dCeilingHeightSet = false;
            m_ixRoomLToEdit = 0;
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
            clearAllFields();
        }


        //This property is called to get the value stored in ixRoomL
        public Int32 ixRoomL { get => m_ixRoomL; set { m_ixRoomL = value; m_ixRoomLSet = true; } }

        //This property is called to get the value stored in ixRoomS
        public Int32 ixRoomS { get => m_ixRoomS; set { m_ixRoomS = value; m_ixRoomSSet = true; } }

        //This property is called to get the value stored in sNumber
        public string sNumber { get => m_sNumber; set { m_sNumber = value; m_sNumberSet = true; } }

        //This property is called to get the value stored in dArea
        public double? dArea { get => m_dArea; set { m_dArea = value; m_dAreaSet = true; } }

        //This property is called to get the value stored in dCeilingHeight
        public double? dCeilingHeight { get => m_dCeilingHeight; set { m_dCeilingHeight = value; m_dCeilingHeightSet = true; } }
    }
}
