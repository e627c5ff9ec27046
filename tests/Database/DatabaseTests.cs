/*
 * Checks the record classes and table helpers against a project database file written by
 * ProjectDb. The constructor opens one connection that the test writes through. Reopen opens a
 * second connection on the same file, so every read shows what reached the file rather than what
 * the writing object holds. Dispose closes the first connection and then deletes the folder.
 */
using System;
using System.IO;
using DorleRa.DB.General;
using DorleRa.DB.Utils;
using DorleRa.Tests.Helpers;
using Xunit;

namespace DorleRa.Tests.Database
{
    public class DatabaseTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dorlera-db-" + Guid.NewGuid().ToString("N"));
        private readonly Jet64Lib.DBConnection _db = new Jet64Lib.DBConnection();

        public DatabaseTests()
        {
            _db.Open(ProjectDb.Create(_folder), false, false);
        }

        public void Dispose()
        {
            _db.Close();
            Directory.Delete(_folder, true);
        }

        private Jet64Lib.DBConnection Reopen()
        {
            var db = new Jet64Lib.DBConnection();
            db.Open(Path.Combine(_folder, "project.db"), false, false);
            return db;
        }

        [Fact]
        public void GlobalMemo_AddNew_Seek_Edit_Delete_ReachTheFile()
        {
            var memo = new tblGlobalMemo(_db);
            memo.sKey = "A1";
            memo.sText = "first";
            memo.AddNew();
            memo.sKey = "B2";
            memo.sText = "second";
            memo.AddNew();
            // Indexes are numbered from 1 in insertion order, so the second record gets 2.
            Assert.Equal(2, memo.ixGlobalMemo);

            var read = new tblGlobalMemo(Reopen());
            // Seek takes either the index number or the sKey text, and returns false when nothing
            // matches.
            Assert.True(read.Seek(1));
            Assert.Equal("first", read.sText);
            Assert.True(read.Seek("B2"));
            Assert.Equal(2, read.ixGlobalMemo);
            Assert.False(read.Seek("C3"));

            // Edit and Delete act on the record that the last Seek loaded.
            memo.Seek(1);
            memo.sText = "edited";
            memo.Edit();
            memo.Seek(2);
            memo.Delete();

            read = new tblGlobalMemo(Reopen());
            Assert.True(read.Seek("A1"));
            Assert.Equal("edited", read.sText);
            Assert.False(read.Seek(2));

            // A new key set after the seek is written into the record that was loaded.
            memo.Seek(1);
            memo.ixGlobalMemo = 5;
            memo.Edit();
            read = new tblGlobalMemo(Reopen());
            Assert.True(read.Seek("A1"));
            Assert.Equal(5, read.ixGlobalMemo);
        }

        [Fact]
        public void DMTable_SeeksAndDeletesByItsIndex()
        {
            var memo = new tblGlobalMemo(_db);
            memo.sKey = "A1";
            memo.AddNew();
            var table = new DMTable(_db, "tblGlobalMemo", "ixGlobalMemo");

            object record;
            Assert.True(table.Seek(1, out record));
            // A record reads as field name and value pairs in column order; the sText that was
            // never set comes back as the column's default empty string.
            Assert.Equal(new object[] { "ixGlobalMemo", 1, "sKey", "A1", "sText", "" }, (object[])record);
            Assert.False(table.IsEOF());
            table.Delete(1);
            Assert.False(table.Seek(1, out record));
            // After a failed seek the table stands at end of file.
            Assert.True(table.IsEOF());
            Assert.False(new tblGlobalMemo(Reopen()).Seek(1));
        }

        [Fact]
        public void TableHelper_OpensTheFile_OrThrows()
        {
            new TableHelper(Path.Combine(_folder, "project.db"), "tblGlobalMemo");
            // A missing file throws when the helper is built, not on first use.
            var ex = Assert.Throws<InvalidOperationException>(() => new TableHelper(Path.Combine(_folder, "missing.db"), "tblGlobalMemo"));
            Assert.StartsWith("Failed to open database", ex.Message);
        }
    }
}
