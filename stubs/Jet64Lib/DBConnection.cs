// Stand-in for the product's database engine: named tables kept in one file as a System.Data DataSet written as XML.
using System;
using System.Data;
using System.Linq;

namespace Jet64Lib
{
    public class DBConnection
    {
        private DataSet m_ds;
        private string m_sPath;
        private bool m_bOk;
        private DataTable m_table;
        private string m_sIndex;
        private DataRow[] m_rows = new DataRow[0];
        private int m_ixRow = -1;

        public string Open(string path, bool bExclusive, bool bReadOnly)
        {
            Close();
            try
            {
                var ds = new DataSet();
                ds.ReadXml(path, XmlReadMode.ReadSchema);
                m_ds = ds;
                m_sPath = path;
                m_bOk = true;
                return path;
            }
            catch (Exception)
            {
                return "";
            }
        }

        public bool IsOpen() => m_ds != null;

        public bool StatusIsOk() => m_bOk;

        public void Close()
        {
            m_ds = null;
            m_bOk = false;
            m_table = null;
        }

        /// <summary>
        /// Makes a table current with an index (index name = column name); the position is kept
        /// when neither changes.
        /// </summary>
        public bool Table(string table, string index)
        {
            if (m_ds == null || !m_ds.Tables.Contains(table) || !m_ds.Tables[table].Columns.Contains(index))
            {
                m_table = null;
                return false;
            }
            DataRow current = Current();
            m_table = m_ds.Tables[table];
            m_sIndex = index;
            m_rows = m_table.Select("", index);
            m_ixRow = Array.IndexOf(m_rows, current);
            return true;
        }

        public bool Seek(ref object key, out object record)
        {
            object k = key;
            return Move(m_table == null ? -1 : Array.FindIndex(m_rows, r => Equals(r[m_sIndex], k)), out record);
        }

        public bool MoveFirst(out object record) => Move(0, out record);

        public bool MoveNext(out object record) => Move(m_ixRow + 1, out record);

        public bool Append(ref object fields, bool bLock, out object record)
        {
            record = null;
            if (m_table == null)
            {
                return false;
            }
            DataRow row = m_table.NewRow();
            string sIx = "ix" + m_table.TableName.Substring(3);
            if (m_table.Columns.Contains(sIx))
            {
                row[sIx] = m_table.Rows.Count == 0 ? 1 : m_table.Rows.Cast<DataRow>().Max(r => Convert.ToInt32(r[sIx])) + 1;
            }
            SetFields(row, fields);
            m_table.Rows.Add(row);
            Write();
            return Move(Array.IndexOf(m_rows, row), out record);
        }

        public bool Replace(ref object fields, out object record)
        {
            record = null;
            DataRow row = Current();
            if (row == null)
            {
                return false;
            }
            SetFields(row, fields);
            Write();
            return Move(Array.IndexOf(m_rows, row), out record);
        }

        public bool Delete()
        {
            DataRow row = Current();
            if (row == null)
            {
                return false;
            }
            row.Delete();
            Write();
            m_ixRow = -1;
            return true;
        }

        public bool IsEOF() => Current() == null;

        public void CloseTable(string table)
        {
            if (m_table != null && m_table.TableName == table)
            {
                m_table = null;
            }
        }

        private DataRow Current() => m_table != null && m_ixRow >= 0 && m_ixRow < m_rows.Length ? m_rows[m_ixRow] : null;

        private bool Move(int ixRow, out object record)
        {
            m_ixRow = ixRow;
            DataRow row = Current();
            record = row == null ? null : row.Table.Columns.Cast<DataColumn>().SelectMany(c => new[] { c.ColumnName, row[c] }).ToArray();
            return row != null;
        }

        private static void SetFields(DataRow row, object fields)
        {
            object[] data = (object[])fields;
            for (int ix = 0; ix < data.Length; ix += 2)
            {
                row[(string)data[ix]] = data[ix + 1] ?? DBNull.Value;
            }
        }

        /// <summary>
        /// Saves the file and re-reads the index order.
        /// </summary>
        private void Write()
        {
            m_ds.AcceptChanges();
            m_ds.WriteXml(m_sPath, XmlWriteMode.WriteSchema);
            m_rows = m_table.Select("", m_sIndex);
        }
    }
}
