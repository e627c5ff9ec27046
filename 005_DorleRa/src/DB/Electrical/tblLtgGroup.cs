using System;
using System.Collections.Generic;
using System.Linq;

namespace DorleRa.DB.Electrical
{
    /// <summary>
    /// Record buffer for tblLtgGroup, shaped like tblGlobalMemo (public, as the models take it); First
    /// and Next walk the table in ixLtgGroup order.
    /// </summary>
    public class tblLtgGroup
    {
        private Jet64Lib.DBConnection database;
        private Int32 m_ixLtgGroup;
        private string m_sName;
        private Int32 m_iNumber;
        private Int32? m_ixRoomL;
        private bool m_bSubtractAreaFromRoom;
        private double? m_dArea;
        private string m_sIlluminanceCategory;
        private double? m_dLightingPowerDensity;
        private double? m_dHeight;
        private double? m_dLength;
        private double? m_dMountingHeight;
        private bool m_bAddNew;
        private bool m_bEdit;
        private int m_ixLtgGroupToEdit;
        private bool m_ixLtgGroupSet;
        private bool m_sNameSet;
        private bool m_iNumberSet;
        private bool m_ixRoomLSet;
        private bool m_bSubtractAreaFromRoomSet;
        private bool m_dAreaSet;
        private bool m_sIlluminanceCategorySet;
        private bool m_dLightingPowerDensitySet;
        private bool m_dHeightSet;
        private bool m_dLengthSet;
        private bool m_dMountingHeightSet;
        public tblLtgGroup(Jet64Lib.DBConnection _db)
        {
            database = _db;
            m_bAddNew = false;
            m_bEdit = false;
            m_ixLtgGroupToEdit = 0;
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
            clearAllFields();
        }
        public bool Seek(int index)
        {
            if (database != null)
            {
                database.Table("tblLtgGroup", "ixLtgGroup");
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
                database.Table("tblLtgGroup", "ixLtgGroup");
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
                database.CloseTable("tblLtgGroup");
            }
        }

        public void SetCurrentIndex(string sIndex)
        {
            if (database != null)
            {
                database.Table("tblLtgGroup", sIndex);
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
            m_ixLtgGroupToEdit = m_ixLtgGroup;
            Update();
        }

        public void Delete()
        {
            if (database != null)
            {
                database.Table("tblLtgGroup", "ixLtgGroup");
                if (Seek(m_ixLtgGroup))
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
            if (m_ixLtgGroupSet)
            {
                data.Add("ixLtgGroup");
                data.Add(m_ixLtgGroup);
            }
            if (m_sNameSet)
            {
                data.Add("sName");
                data.Add(m_sName);
            }
            if (m_iNumberSet)
            {
                data.Add("iNumber");
                data.Add(m_iNumber);
            }
            if (m_ixRoomLSet)
            {
                data.Add("ixRoomL");
                data.Add(m_ixRoomL);
            }
            if (m_bSubtractAreaFromRoomSet)
            {
                data.Add("bSubtractAreaFromRoom");
                data.Add(m_bSubtractAreaFromRoom);
            }
            if (m_dAreaSet)
            {
                data.Add("dArea");
                data.Add(m_dArea);
            }
            if (m_sIlluminanceCategorySet)
            {
                data.Add("sIlluminanceCategory");
                data.Add(m_sIlluminanceCategory);
            }
            if (m_dLightingPowerDensitySet)
            {
                data.Add("dLightingPowerDensity");
                data.Add(m_dLightingPowerDensity);
            }
            if (m_dHeightSet)
            {
                data.Add("dHeight");
                data.Add(m_dHeight);
            }
            if (m_dLengthSet)
            {
                data.Add("dLength");
                data.Add(m_dLength);
            }
            if (m_dMountingHeightSet)
            {
                data.Add("dMountingHeight");
                data.Add(m_dMountingHeight);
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
                if (database.Table("tblLtgGroup", "ixLtgGroup"))
                {
                    object oReturnData;
                    database.Append(ref oFieldData, false, out oReturnData);
                    TransferData(ref oReturnData);
                }
            }
            else if (m_bEdit)
            {
                if (Seek(m_ixLtgGroupToEdit))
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
            m_ixLtgGroupSet = false;
            m_sNameSet = false;
            m_iNumberSet = false;
            m_ixRoomLSet = false;
            m_bSubtractAreaFromRoomSet = false;
            m_dAreaSet = false;
            m_sIlluminanceCategorySet = false;
            m_dLightingPowerDensitySet = false;
            m_dHeightSet = false;
            m_dLengthSet = false;
            m_dMountingHeightSet = false;
            m_ixLtgGroupToEdit = 0;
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
                        if (sFieldName == "ixLtgGroup")
                        {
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
            clearAllFields();
        }


        //This property is called to get the value stored in ixLtgGroup
        public Int32 ixLtgGroup { get => m_ixLtgGroup; set { m_ixLtgGroup = value; m_ixLtgGroupSet = true; } }

        //This property is called to get the value stored in sName
        public string sName { get => m_sName; set { m_sName = value; m_sNameSet = true; } }

        //This property is called to get the value stored in iNumber
        public Int32 iNumber { get => m_iNumber; set { m_iNumber = value; m_iNumberSet = true; } }

        //This property is called to get the value stored in ixRoomL
        public Int32? ixRoomL { get => m_ixRoomL; set { m_ixRoomL = value; m_ixRoomLSet = true; } }

        //This property is called to get the value stored in bSubtractAreaFromRoom
        public bool bSubtractAreaFromRoom { get => m_bSubtractAreaFromRoom; set { m_bSubtractAreaFromRoom = value; m_bSubtractAreaFromRoomSet = true; } }

        //This property is called to get the value stored in dArea
        public double? dArea { get => m_dArea; set { m_dArea = value; m_dAreaSet = true; } }

        //This property is called to get the value stored in sIlluminanceCategory
        public string sIlluminanceCategory { get => m_sIlluminanceCategory; set { m_sIlluminanceCategory = value; m_sIlluminanceCategorySet = true; } }

        //This property is called to get the value stored in dLightingPowerDensity
        public double? dLightingPowerDensity { get => m_dLightingPowerDensity; set { m_dLightingPowerDensity = value; m_dLightingPowerDensitySet = true; } }

        //This property is called to get the value stored in dHeight
        public double? dHeight { get => m_dHeight; set { m_dHeight = value; m_dHeightSet = true; } }

        //This property is called to get the value stored in dLength
        public double? dLength { get => m_dLength; set { m_dLength = value; m_dLengthSet = true; } }

        //This property is called to get the value stored in dMountingHeight
        public double? dMountingHeight { get => m_dMountingHeight; set { m_dMountingHeight = value; m_dMountingHeightSet = true; } }
    }
}
