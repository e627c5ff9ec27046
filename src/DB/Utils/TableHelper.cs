/*
 * Opens a Jet64Lib connection to the given file when constructed and throws
 * InvalidOperationException, carrying the Open result text, if the status is not OK; the table
 * name is only stored.
 */
using System;

namespace DorleRa.DB.Utils
{
    public class TableHelper
    {
        private Jet64Lib.DBConnection _connection;
        private string _tableName;
        public TableHelper(string fileName, string tableName)
        {
            _connection = new Jet64Lib.DBConnection();
            string result = _connection.Open(fileName, false, false);

            if (!_connection.StatusIsOk())
            {
                throw new InvalidOperationException("Failed to open database: " + result);
            }
            _tableName = tableName;

        }


    }
}
