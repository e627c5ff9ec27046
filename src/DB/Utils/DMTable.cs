/*
 * Wraps one named table of a Jet64Lib connection, together with the index it was created with, to
 * seek by integer key, test for end of table, delete by key and close. When the connection is
 * null, each method returns false, true or nothing instead of touching the database.
 */
namespace DorleRa.DB.Utils
{
    public class DMTable
    {
        private Jet64Lib.DBConnection _database;
        private string _tableName;
        private string _indexName;

        public string TableName
        {
            get => _tableName;
        }

        public string IndexName
        {
            get => _indexName;
        }

        public DMTable(Jet64Lib.DBConnection db, string tableName, string tableIndexName)
        {
            _database = db;
            _tableName = tableName;
            _indexName = tableIndexName;
        }

        /// <summary>
        /// Reselects the stored index first, so an earlier SetCurrentIndex call does not affect
        /// this lookup. With no connection, seekReturn stays null.
        /// </summary>
        public bool Seek(int index, out object seekReturn)
        {
            seekReturn = null;

            if (_database != null)
            {
                _database.Table(TableName, IndexName);
                object obIndex = index;
                if (_database.Seek(ref obIndex, out seekReturn))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsEOF()
        {

            if (_database == null)
            {
                // No connection is treated as already being at the end.
                return true;
            }

            return _database.IsEOF();
        }

        public void Close()
        {
            if (_database != null)
            {
                _database.CloseTable(TableName);
            }

        }

        public void SetCurrentIndex(string sIndex)
        {
            if (_database != null)
            {
                _database.Table(TableName, sIndex);
            }

        }

        public void Delete(int ixDelete)
        {
            if (_database != null)
            {
                _database.Table(TableName, IndexName);
                object seekReturn;
                // Deletes only when a record with that key is found.
                if (Seek(ixDelete, out seekReturn))
                {
                    _database.Delete();
                }
            }
        }
    }

}
