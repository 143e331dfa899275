/*
 * Tests DapperContext directly. One test writes a custom schema and update XML into a fresh
 * install and reads the result through a probe in that domain. It checks the tables and columns,
 * and that both XML files are consumed. The other test works in the test domain on a scratch
 * TestRow table, covering type round-trips in bulk insert, rollback of a failing batch and
 * single-row reads.
 */
using Dapper;
using Elrivio.SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;
using Xunit;

namespace Elrivio.Tests
{
    /// <summary>
    /// 测试用表
    /// </summary>
    public class TestRow
    {
        /// <summary>
        /// The database assigns this value; the rows are read back ordered by it.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public long Size { get; set; }
        public bool Done { get; set; }
        public DateTime AddTime { get; set; }
        public double Rate { get; set; }
        public long? ParentId { get; set; }
        /// <summary>
        /// Neither TestRow table has a Children column, so a bulk copy must skip this property.
        /// </summary>
        [NotMapped]
        public List<string> Children { get; set; } = new List<string>();
    }

    /// <summary>
    /// 在新安装目录里调用 DapperContext
    /// </summary>
    public class SQLiteProbe : MarshalByRefObject
    {
        /// <summary>
        /// Runs in the fresh domain, so DapperContext there uses that install's database. Only
        /// string arrays cross back to the caller.
        /// </summary>
        public string[] Columns(string table)
        {
            var rows = DapperContext.GetInstance().GetList<dynamic>("select name from pragma_table_info(@table)", new { table });
            return rows.Select(r => (string)r.name).ToArray();
        }

        public string[] Tables()
        {
            return DapperContext.GetInstance().GetList<dynamic>("select name from sqlite_master where type='table'").Select(r => (string)r.name).ToArray();
        }
    }

    public class SQLiteTests
    {
        /// <summary>
        /// Other starts with only an Id column, so an Extra column can only come from the update
        /// file.
        /// </summary>
        private const string Schema = "<Tables><Table><Name>TestRow</Name><Sql>CREATE TABLE TestRow (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Size INTEGER, Done INTEGER, AddTime DATETIME)</Sql></Table>"
            + "<Table><Name>Other</Name><Sql>CREATE TABLE Other (Id INTEGER)</Sql></Table></Tables>";

        [Fact]
        public void NewInstallBuildsTablesAndAppliesOnlyMissingColumns()
        {
            string folder = FreshInstall.NewFolder();
            File.WriteAllText(folder + "SQliteDataTabel.xml", Schema);
            // 第一行的字段已存在，不应再执行（执行会因重复字段失败并留在日志里，这里用一个会改变结果的语句检验）
            File.WriteAllText(folder + "UpdateSQlite.xml", "<Rows>"
                + "<Row><T>TestRow</T><C>Name</C><S>ALTER TABLE TestRow RENAME TO Renamed</S></Row>"
                + "<Row><T>Other</T><C>Extra</C><S>ALTER TABLE Other ADD COLUMN Extra TEXT</S></Row>"
                + "</Rows>");

            // The asserts below make the first database calls inside that domain and see whatever
            // it built from the two files.
            SQLiteProbe probe = FreshInstall.Create<SQLiteProbe>(folder);

            Assert.Contains("TestRow", probe.Tables());
            // The absence of Renamed shows that the row naming an existing column (Name) was
            // skipped.
            Assert.DoesNotContain("Renamed", probe.Tables());
            Assert.Equal(new[] { "Id", "Extra" }, probe.Columns("Other"));
            // Both XML files are expected to be gone after setup, and the database file to exist.
            Assert.False(File.Exists(folder + "SQliteDataTabel.xml"));
            Assert.False(File.Exists(folder + "UpdateSQlite.xml"));
            Assert.True(File.Exists(folder + "Elrivio.db"));
        }

        [Fact]
        public void BulkCopyWritesRowsThatGetListAndGetFirstReadBack()
        {
            // Uses the test's own domain and database. IF NOT EXISTS and DELETE let reruns start
            // from an empty table, and Name NOT NULL supports the failing batch below.
            DapperContext db = DapperContext.GetInstance();
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS TestRow (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL, Size INTEGER, Done INTEGER, AddTime DATETIME, Rate REAL, ParentId INTEGER)");
            db.ExecuteNonQuery("DELETE FROM TestRow");
            DateTime now = new DateTime(2026, 12, 13, 8, 30, 0);
            // Row a covers a 3 GiB long, true, a fractional double and a set ParentId. Row b's
            // quote checks that text values survive intact.
            db.SqlBulkCopyByDatatable("TestRow", new List<TestRow>
            {
                new TestRow { Name = "a", Size = 3L * 1024 * 1024 * 1024, Done = true, AddTime = now, Rate = 1.5, ParentId = 7 },
                new TestRow { Name = "b'c", Size = 1, AddTime = now }
            });

            List<TestRow> rows = db.GetList<TestRow>("select * from TestRow order by Id");
            Assert.Equal(new[] { "a", "b'c" }, rows.Select(r => r.Name));
            Assert.Equal(3L * 1024 * 1024 * 1024, rows[0].Size);
            Assert.True(rows[0].Done);
            Assert.Equal(now, rows[1].AddTime);
            Assert.Equal(1.5, rows[0].Rate);
            Assert.Equal(7L, rows[0].ParentId);
            // An unset nullable ParentId reads back as null, not 0.
            Assert.Null(rows[1].ParentId);

            // 有一行写入失败时整批回滚，并把错误抛给调用者
            Assert.ThrowsAny<Exception>(() => db.SqlBulkCopyByDatatable("TestRow", new List<TestRow> { new TestRow { Name = "x" }, new TestRow { Name = null } }));
            // Still two rows, so the valid x row was rolled back along with the batch.
            Assert.Equal(2, db.GetList<TestRow>("select * from TestRow").Count);

            db.ExecuteNonQuery("UPDATE TestRow SET Done = 1 WHERE Name = @name", new { name = "b'c" });
            TestRow first = db.GetFirst<TestRow>("select * from TestRow where Name = @name", new { name = "b'c" });
            Assert.True(first.Done);
            // GetFirst is expected to return null, rather than throw, when no row matches.
            Assert.Null(db.GetFirst<TestRow>("select * from TestRow where Name = @name", new { name = "none" }));
        }
    }
}
