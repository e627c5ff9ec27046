/*
 * Keeps one record of the tblGlobalMemo table in memory over a Jet64Lib connection. Seek loads a
 * record by ixGlobalMemo or by sKey, and the properties read and change its ixGlobalMemo, sKey and
 * sText values. Each property setter marks its field as set. AddNew or Edit then sends only the
 * set fields to Append or Replace, as alternating name and value entries. Every record the
 * connection returns goes through TransferData, which also clears the set flags, so changes must
 * be assigned after the last Seek and before AddNew or Edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorleRa.DB.General
{
    class tblGlobalMemo
    {
        private Jet64Lib.DBConnection database;
        private int m_ixGlobalMemo;
        private string m_sKey;
        private string m_sText;
        /// <summary>
        /// These two flags choose whether Update appends or replaces; Update clears both after
        /// making that choice.
        /// </summary>
        private bool m_bAddNew;
        private bool m_bEdit;
        /// <summary>
        /// Index of the record that an Edit replaces; it is reset to 0 on every clear.
        /// </summary>
        private int m_ixGlobalMemoToEdit;
        /// <summary>
        /// These flags record which properties were assigned since the last clear, and only flagged
        /// fields are sent by Update.
        /// </summary>
        private bool m_ixGlobalMemoSet;
        private bool m_sKeySet;
        private bool m_sTextSet;
        public tblGlobalMemo(Jet64Lib.DBConnection _db)
        {
            database = _db;
            m_bAddNew = false;
            m_bEdit = false;
            m_ixGlobalMemoToEdit = 0;
            m_ixGlobalMemo = 0;
            m_sKey = "";
            m_sText = "";
            clearAllFields();
        }
        /// <summary>
        /// Switches to the ixGlobalMemo index before seeking. On a match the found record is copied
        /// into the fields and the set flags are cleared, which drops any unsaved changes.
        /// </summary>
        public bool Seek(int index)
        {
            if (database != null)
            {
                database.Table("tblGlobalMemo", "ixGlobalMemo");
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

        /// <summary>
        /// Works like the integer Seek but looks up by sKey, and leaves the table on the sKey
        /// index.
        /// </summary>
        public bool Seek(string index)
        {
            if (database != null)
            {
                database.Table("tblGlobalMemo", "sKey");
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
        public void Close()
        {
            if (database != null)
            {
                database.CloseTable("tblGlobalMemo");
            }
        }

        /// <summary>
        /// Only changes the index of the open table; each Seek selects its own index again.
        /// </summary>
        public void SetCurrentIndex(string sIndex)
        {
            if (database != null)
            {
                database.Table("tblGlobalMemo", sIndex);
            }
        }
        /// <summary>
        /// Update appends a record built from the fields set since the last clear; if none are set,
        /// nothing is written.
        /// </summary>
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
            // The record replaced is the one loaded: when ixGlobalMemo was set to a new value, its
            // setter kept the loaded index, and the new value is written into that record.
            if (!m_ixGlobalMemoSet)
            {
                m_ixGlobalMemoToEdit = m_ixGlobalMemo;
            }
            Update();
        }

        /// <summary>
        /// Deletes the record whose index is currently in ixGlobalMemo, including a value just
        /// assigned; if no record has that index, nothing is deleted.
        /// </summary>
        public void Delete()
        {
            if (database != null)
            {
                database.Table("tblGlobalMemo", "ixGlobalMemo");
                // This Seek also loads the record into the fields and clears the set flags before
                // the delete.
                if (Seek(m_ixGlobalMemo))
                {
                    database.Delete();
                }
            }
        }

        /// <summary>
        /// Builds the argument array from the set fields in the fixed order ixGlobalMemo, sKey,
        /// sText. For example, with only sKey and sText set it becomes {"sKey", key, "sText",
        /// text}, which is four entries.
        /// </summary>
        private void Update()
        {
            if (database == null)
            {
                return;
            }
            IList<object> data = new List<object>();
            //transfer the values to the arguments array
            if (m_ixGlobalMemoSet)
            {
                data.Add("ixGlobalMemo");
                data.Add(m_ixGlobalMemo);
            }
            if (m_sKeySet)
            {
                data.Add("sKey");
                data.Add(m_sKey);
            }
            if (m_sTextSet)
            {
                data.Add("sText");
                data.Add(m_sText);
            }

            // With no set fields, neither Append nor Replace is called.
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

            // The array is passed as a single object because Append and Replace take it by ref as
            // object.
            object oFieldData = fieldData;

            if (m_bAddNew)
            {
                if (database.Table("tblGlobalMemo", "ixGlobalMemo"))
                {
                    object oReturnData;
                    database.Append(ref oFieldData, false, out oReturnData);
                    TransferData(ref oReturnData);
                }
            }
            else if (m_bEdit)
            {
                // This Seek copies the stored record into the fields and clears the set flags, so
                // the pending values survive only in fieldData, which was built above it.
                if (Seek(m_ixGlobalMemoToEdit))
                {
                    object oReturnData;
                    database.Replace(ref oFieldData, out oReturnData);

                    // The record returned by Replace becomes the loaded state.
                    TransferData(ref oReturnData);
                }
            }
            m_bAddNew = false;
            m_bEdit = false;
            clearAllFields();
        }

        private void clearAllFields()
        {
            m_ixGlobalMemoSet = false;
            m_sKeySet = false;
            m_sTextSet = false;
            // Clearing also resets the edit target, so each Edit, or a new ixGlobalMemo, captures
            // it again.
            m_ixGlobalMemoToEdit = 0;
        }

        /// <summary>
        /// Reads the record as alternating field name and value entries. For example,
        /// {"ixGlobalMemo", 7, "sKey", "A"} sets the index to 7 and the key to "A" and leaves sText
        /// unchanged. Unknown names, values of the wrong type and a non-array argument are ignored.
        /// </summary>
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
                        if (sFieldName == "ixGlobalMemo")
                        {
                            if (recordArray[ix + 1] is Int32)
                            {
                                m_ixGlobalMemo = (Int32)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "sKey")
                        {
                            if (recordArray[ix + 1] is string)
                            {
                                m_sKey = (string)recordArray[ix + 1];
                            }
                        }
                        else if (sFieldName == "sText")
                        {
                            if (recordArray[ix + 1] is string)
                            {
                                m_sText = (string)recordArray[ix + 1];
                            }
                        }

                    }
                }
            }
            // Runs even when nothing was copied, so any load discards unsaved changes.
            clearAllFields();
        }



        //This property is called to get the value stored in ixGlobalMemo
        public Int32 ixGlobalMemo { get => m_ixGlobalMemo; set { if (!m_ixGlobalMemoSet) { m_ixGlobalMemoToEdit = m_ixGlobalMemo; } m_ixGlobalMemo = value; m_ixGlobalMemoSet = true; } }

        //This property is called to get the value stored in sKey
        public string sKey { get => m_sKey; set { m_sKey = value; m_sKeySet = true; } }

        //This property is called to get the value stored in sText
        public string sText { get => m_sText; set { m_sText = value; m_sTextSet = true; } }
    }
}
