/*
 * Exercises DBHelper against its shared database: single queries, batches, a database that will
 * not open, encrypted queries and batches answered as serialized DataTable text, and the XML
 * report from execOriQuery. Most tests first create their own table through WUpdate. Results are
 * judged by the returned table's name, "ok" or "error", and then by its rows.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using countdown;
using Xunit;

// All DBHelper tests share the one database file, so they stay in this one class, which xunit runs in turn;
// each makes its own table.
public class DBHelperTests
{
    /// <summary>
    /// A Guid in "N" form is 32 hex digits with no hyphens, so the leading letter makes this a
    /// valid bare table name. xunit builds a new instance for each test, so each test gets a fresh
    /// name.
    /// </summary>
    private readonly string table = "t" + Guid.NewGuid().ToString("N");

    private void CreateTableWithTwoRows()
    {
        // Checking for "ok" here makes a failed setup fail the test at once.
        Assert.Equal("ok", DBHelper.WUpdate(new[] {
            "create table " + table + "(a int, b text)",
            "insert into " + table + " values(1, 'x')",
            "insert into " + table + " values(2, 'y')" }).TableName);
    }

    [Fact]
    public void WDataGivesTheRowsOrAnErrorTable()
    {
        CreateTableWithTwoRows();
        DataTable rows = DBHelper.WData("select b from " + table + " order by a");
        Assert.Equal("ok", rows.TableName);
        Assert.Equal(new object[] { "x", "y" }, new[] { rows.Rows[0]["b"], rows.Rows[1]["b"] });

        // On failure WData returns a one-row table whose ErrorSql column holds the statement and
        // whose Error column holds the message.
        DataTable error = DBHelper.WData("select * from missing_table");
        Assert.Equal("error", error.TableName);
        Assert.Equal("select * from missing_table", error.Rows[0]["ErrorSql"]);
        Assert.Contains("missing_table", (string)error.Rows[0]["Error"]);
    }

    [Fact]
    public void WUpdateGivesTheLastSelectsRows()
    {
        // The leading spaces show that a final select is still recognized, and its rows become the
        // batch's result.
        DataTable rows = DBHelper.WUpdate(new[] {
            "create table " + table + "(a int)",
            "insert into " + table + " values(7)",
            "  select a from " + table });
        Assert.Equal("ok", rows.TableName);
        Assert.Equal(7, rows.Rows[0]["a"]);
        // A batch that ends in a statement other than a select gives an empty table.
        Assert.Equal(0, DBHelper.WUpdate(new[] { "update " + table + " set a = 8" }).Rows.Count);
    }

    [Fact]
    public void AFailingStatementRollsBackTheBatch()
    {
        CreateTableWithTwoRows();
        // The delete succeeds before the insert fails; the later count of two rows shows that the
        // delete was undone.
        DataTable error = DBHelper.WUpdate(new[] {
            "delete from " + table,
            "insert into missing_table values(1)" });
        Assert.Equal("error", error.TableName);
        // Here the message sits in the UPDATE column, not in Error as with WData.
        Assert.Equal("insert into missing_table values(1)", error.Rows[0]["ERRORSQL"]);
        Assert.Contains("missing_table", (string)error.Rows[0]["UPDATE"]);
        Assert.Equal(2, DBHelper.WData("select * from " + table).Rows.Count);

        // A failing select at the end of a batch also undoes the earlier delete.
        Assert.Equal("error", DBHelper.WUpdate(new[] { "delete from " + table, "select * from missing_table" }).TableName);
        Assert.Equal(2, DBHelper.WData("select * from " + table).Rows.Count);
    }

    [Fact]
    public void WUpdateGivesAnErrorTableWhenTheDatabaseWillNotOpen()
    {
        // A directory is put where the app_data database file goes, so opening it fails. Any
        // existing file is moved aside and restored in finally.
        string file = Path.Combine(Application.StartupPath, "app_data", "zjk.mdb");
        bool existed = File.Exists(file);
        if (existed) File.Move(file, file + ".aside");
        Directory.CreateDirectory(file);
        try
        {
            Assert.Equal("error", DBHelper.WUpdate(new[] { "select 1" }).TableName);
        }
        finally
        {
            Directory.Delete(file);
            if (existed) File.Move(file + ".aside", file);
        }
    }

    [Fact]
    public void EncryptedQueryAndBatchAnswerAsDataTableXml()
    {
        var des = new MYdes();
        // The decrypted batch is split on semicolons, and the trailing newline after the last one
        // is tolerated.
        string batch = DBHelper.DTUpdate(des.Encrypt(
            "create table " + table + "(a int, b text);insert into " + table + " values(1, 'x');select * from " + table + ";\n"));
        DataTable updated = DBHelper.DeserializeDataTable(batch);
        Assert.Equal("ok", updated.TableName);
        Assert.Equal("x", updated.Rows[0]["b"]);

        DataTable queried = DBHelper.DeserializeDataTable(DBHelper.DTWData(des.Encrypt("select a, b from " + table)));
        Assert.Equal("ok", queried.TableName);
        Assert.Equal(new[] { "a", "b" }, new[] { queried.Columns[0].ColumnName, queried.Columns[1].ColumnName });
        // Values keep their types through serialization, so column a comes back as the int 1.
        Assert.Equal(new object[] { 1, "x" }, queried.Rows[0].ItemArray);
    }

    [Fact]
    public void ExecOriQueryReportsRowsOrTheError()
    {
        CreateTableWithTwoRows();
        var good = new XmlDocument();
        // The reply has an xml root with ISSUCCESS, and each row is a RESULTROW whose child
        // elements are named after the columns.
        good.LoadXml(DBHelper.execOriQuery("select a, b from " + table + " order by a", ""));
        Assert.Equal("true", good.SelectSingleNode("/xml/ISSUCCESS").InnerText);
        XmlNodeList rows = good.SelectNodes("/xml/RESULTSET/RESULT/RESULTROW");
        Assert.Equal(2, rows.Count);
        Assert.Equal("2", rows[1]["a"].InnerText);
        Assert.Equal("y", rows[1]["b"].InnerText);

        var bad = new XmlDocument();
        bad.LoadXml(DBHelper.execOriQuery("select * from missing_table", ""));
        Assert.Equal("false", bad.SelectSingleNode("/xml/ISSUCCESS").InnerText);
        // ERRORINFO is the failing statement, then "||", then the message, and no rows follow.
        Assert.StartsWith("select * from missing_table||", bad.SelectSingleNode("/xml/ERRORINFO").InnerText);
        Assert.Contains("missing_table", bad.SelectSingleNode("/xml/ERRORINFO").InnerText);
        Assert.Empty(bad.SelectNodes("//RESULTROW"));
    }
}
