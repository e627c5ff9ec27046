using System;
using System.Collections.Generic;
using System.Linq;

namespace DorleRa.DB.Electrical
{
    /// <summary>
    /// Record buffer for tblLtgS, shaped like tblGlobalMemo (public, as the models take it); First
    /// and Next walk the table in ixLtgS order.
    /// </summary>
    public class tblLtgS
    {
        private Jet64Lib.DBConnection database;
        private Int32 m_ixLtgS;
        private string m_LF_KEY;
        private string m_sDescription;
        private string m_sShortDescription;
        private string m_sFixtureType;
        private bool m_bExempt;
        private double m_NO_LAMP1;
        private double? m_NO_LAMP2;
        private double? m_NO_LAMP3;
        private double m_WATTS_LAMP1;
        private double? m_WATTS_LAMP2;
        private double? m_WATTS_LAMP3;
        private string m_BALLAST1;
        private double? m_dEnergyWatts;
        private double m_KVA1;
        private double? m_KVA2;
        private double? m_KVA3;
        private bool m_bAddNew;
        private bool m_bEdit;
        private int m_ixLtgSToEdit;
        private bool m_ixLtgSSet;
        private bool m_LF_KEYSet;
        private bool m_sDescriptionSet;
        private bool m_sShortDescriptionSet;
        private bool m_sFixtureTypeSet;
        private bool m_bExemptSet;
        private bool m_NO_LAMP1Set;
        private bool m_NO_LAMP2Set;
        private bool m_NO_LAMP3Set;
        private bool m_WATTS_LAMP1Set;
        private bool m_WATTS_LAMP2Set;
        private bool m_WATTS_LAMP3Set;
        private bool m_BALLAST1Set;
        private bool m_dEnergyWattsSet;
        private bool m_KVA1Set;
        private bool m_KVA2Set;
        private bool m_KVA3Set;
        public tblLtgS(Jet64Lib.DBConnection _db)
        {
            database = _db;
            m_bAddNew = false;
            m_bEdit = false;
            m_ixLtgSToEdit = 0;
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
            clearAllFields();
        }
        public bool Seek(int index)
        {
            if (database != null)
            {
                database.Table("tblLtgS", "ixLtgS");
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
                database.Table("tblLtgS", "ixLtgS");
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
                database.CloseTable("tblLtgS");
            }
        }

        public void SetCurrentIndex(string sIndex)
        {
            if (database != null)
            {
                database.Table("tblLtgS", sIndex);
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
            m_ixLtgSToEdit = m_ixLtgS;
            Update();
        }

        public void Delete()
        {
            if (database != null)
            {
                database.Table("tblLtgS", "ixLtgS");
                if (Seek(m_ixLtgS))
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
            if (m_ixLtgSSet)
            {
                data.Add("ixLtgS");
                data.Add(m_ixLtgS);
            }
            if (m_LF_KEYSet)
            {
                data.Add("LF_KEY");
                data.Add(m_LF_KEY);
            }
            if (m_sDescriptionSet)
            {
                data.Add("sDescription");
                data.Add(m_sDescription);
            }
            if (m_sShortDescriptionSet)
            {
                data.Add("sShortDescription");
                data.Add(m_sShortDescription);
            }
            if (m_sFixtureTypeSet)
            {
                data.Add("sFixtureType");
                data.Add(m_sFixtureType);
            }
            if (m_bExemptSet)
            {
                data.Add("bExempt");
                data.Add(m_bExempt);
            }
            if (m_NO_LAMP1Set)
            {
                data.Add("NO_LAMP1");
                data.Add(m_NO_LAMP1);
            }
            if (m_NO_LAMP2Set)
            {
                data.Add("NO_LAMP2");
                data.Add(m_NO_LAMP2);
            }
            if (m_NO_LAMP3Set)
            {
                data.Add("NO_LAMP3");
                data.Add(m_NO_LAMP3);
            }
            if (m_WATTS_LAMP1Set)
            {
                data.Add("WATTS_LAMP1");
                data.Add(m_WATTS_LAMP1);
            }
            if (m_WATTS_LAMP2Set)
            {
                data.Add("WATTS_LAMP2");
                data.Add(m_WATTS_LAMP2);
            }
            if (m_WATTS_LAMP3Set)
            {
                data.Add("WATTS_LAMP3");
                data.Add(m_WATTS_LAMP3);
            }
            if (m_BALLAST1Set)
            {
                data.Add("BALLAST1");
                data.Add(m_BALLAST1);
            }
            if (m_dEnergyWattsSet)
            {
                data.Add("dEnergyWatts");
                data.Add(m_dEnergyWatts);
            }
            if (m_KVA1Set)
            {
                data.Add("KVA1");
                data.Add(m_KVA1);
            }
            if (m_KVA2Set)
            {
                data.Add("KVA2");
                data.Add(m_KVA2);
            }
            if (m_KVA3Set)
            {
                data.Add("KVA3");
                data.Add(m_KVA3);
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
                if (database.Table("tblLtgS", "ixLtgS"))
                {
                    object oReturnData;
                    database.Append(ref oFieldData, false, out oReturnData);
                    TransferData(ref oReturnData);
                }
            }
            else if (m_bEdit)
            {
                if (Seek(m_ixLtgSToEdit))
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
            m_ixLtgSSet = false;
            m_LF_KEYSet = false;
            m_sDescriptionSet = false;
            m_sShortDescriptionSet = false;
            m_sFixtureTypeSet = false;
            m_bExemptSet = false;
            m_NO_LAMP1Set = false;
            m_NO_LAMP2Set = false;
            m_NO_LAMP3Set = false;
            m_WATTS_LAMP1Set = false;
            m_WATTS_LAMP2Set = false;
            m_WATTS_LAMP3Set = false;
            m_BALLAST1Set = false;
            m_dEnergyWattsSet = false;
            m_KVA1Set = false;
            m_KVA2Set = false;
            m_KVA3Set = false;
            m_ixLtgSToEdit = 0;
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
            clearAllFields();
        }


        //This property is called to get the value stored in ixLtgS
        public Int32 ixLtgS { get => m_ixLtgS; set { m_ixLtgS = value; m_ixLtgSSet = true; } }

        //This property is called to get the value stored in LF_KEY
        public string LF_KEY { get => m_LF_KEY; set { m_LF_KEY = value; m_LF_KEYSet = true; } }

        //This property is called to get the value stored in sDescription
        public string sDescription { get => m_sDescription; set { m_sDescription = value; m_sDescriptionSet = true; } }

        //This property is called to get the value stored in sShortDescription
        public string sShortDescription { get => m_sShortDescription; set { m_sShortDescription = value; m_sShortDescriptionSet = true; } }

        //This property is called to get the value stored in sFixtureType
        public string sFixtureType { get => m_sFixtureType; set { m_sFixtureType = value; m_sFixtureTypeSet = true; } }

        //This property is called to get the value stored in bExempt
        public bool bExempt { get => m_bExempt; set { m_bExempt = value; m_bExemptSet = true; } }

        //This property is called to get the value stored in NO_LAMP1
        public double NO_LAMP1 { get => m_NO_LAMP1; set { m_NO_LAMP1 = value; m_NO_LAMP1Set = true; } }

        //This property is called to get the value stored in NO_LAMP2
        public double? NO_LAMP2 { get => m_NO_LAMP2; set { m_NO_LAMP2 = value; m_NO_LAMP2Set = true; } }

        //This property is called to get the value stored in NO_LAMP3
        public double? NO_LAMP3 { get => m_NO_LAMP3; set { m_NO_LAMP3 = value; m_NO_LAMP3Set = true; } }

        //This property is called to get the value stored in WATTS_LAMP1
        public double WATTS_LAMP1 { get => m_WATTS_LAMP1; set { m_WATTS_LAMP1 = value; m_WATTS_LAMP1Set = true; } }

        //This property is called to get the value stored in WATTS_LAMP2
        public double? WATTS_LAMP2 { get => m_WATTS_LAMP2; set { m_WATTS_LAMP2 = value; m_WATTS_LAMP2Set = true; } }

        //This property is called to get the value stored in WATTS_LAMP3
        public double? WATTS_LAMP3 { get => m_WATTS_LAMP3; set { m_WATTS_LAMP3 = value; m_WATTS_LAMP3Set = true; } }

        //This property is called to get the value stored in BALLAST1
        public string BALLAST1 { get => m_BALLAST1; set { m_BALLAST1 = value; m_BALLAST1Set = true; } }

        //This property is called to get the value stored in dEnergyWatts
        public double? dEnergyWatts { get => m_dEnergyWatts; set { m_dEnergyWatts = value; m_dEnergyWattsSet = true; } }

        //This property is called to get the value stored in KVA1
        public double KVA1 { get => m_KVA1; set { m_KVA1 = value; m_KVA1Set = true; } }

        //This property is called to get the value stored in KVA2
        public double? KVA2 { get => m_KVA2; set { m_KVA2 = value; m_KVA2Set = true; } }

        //This property is called to get the value stored in KVA3
        public double? KVA3 { get => m_KVA3; set { m_KVA3 = value; m_KVA3Set = true; } }
    }
}
