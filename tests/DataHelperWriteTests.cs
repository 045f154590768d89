/*
 * Checks DataHelper's writes. These are statements run by a type name with values bound in order,
 * all-or-nothing transactions, array-bound batch writes, writing an edited DataTable back,
 * inserting a table row by row, and calling a stored procedure once per value. Each test writes
 * rows under its own codes (WE, WT, WI and UT prefixes, ids 301–309 and 321–329), so tests that
 * share the database don't read each other's rows. Results are read back through Rows.
 */
using System;
using System.Data;
using MES接口;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace MES接口.Tests
{
    public class DataHelperWriteTests
    {
        static readonly DataHelper dh = Db.dh;

        static string Rows(string table, string field, string condition)
        {
            // Joins the field of the matching rows with wm_concat, in the order of their first
            // column. For example, barcodes WE1 with 0 and WE2 with 7 give "WE1:0,WE2:7".
            return Db.Value("select wm_concat(" + field + ") from (select * from " + table + " where " + condition + " order by 1) t");
        }

        [Fact]
        public void ExecuteSql_runs_each_type_with_its_values_in_order()
        {
            // An insert is expected to return null. The type name is matched in any case, since
            // "insert" and "INSERT" are both used.
            Assert.Null(dh.ExecuteSql("insert into barcode values (:code, :remain)", "insert", "WE1", "5"));
            dh.ExecuteSql("insert into barcode values (:code, :remain)", "INSERT", "WE2", "6");
            // A select returns a DataTable, and the remaining quantity comes back as a double
            // (6.0).
            Assert.Equal(6.0, ((DataTable)dh.ExecuteSql("select bar_remain from barcode where bar_code=:code", "select", "WE2")).Rows[0][0]);
            // Both WE rows go up by one (5→6 and 6→7), and the call returns the count of 2 rows.
            Assert.Equal(2, dh.ExecuteSql("update barcode set bar_remain=bar_remain+1 where bar_code like 'WE%'", "update"));
            dh.UpdateByCondition("barcode", "bar_remain=0", "bar_code='WE1'");
            Assert.Equal("WE1:0,WE2:7", Rows("barcode", "bar_code||':'||bar_remain", "bar_code like 'WE%'"));
            Assert.Equal(1, dh.ExecuteSql("delete from barcode where bar_code=:code", "delete", "WE1"));
            dh.CheckSQL("delete from barcode where bar_code='WE2'");
            Assert.Equal("0", Db.Value("select count(1) from barcode where bar_code like 'WE%'"));
            // A ? with no value is expected to fail with Oracle's not-all-variables-bound error.
            Assert.Contains("ORA-01008", Assert.Throws<OracleException>(() => dh.CheckSQL("delete from barcode where bar_code=?")).Message);
        }

        [Fact]
        public void ExecuteSQLTran_writes_all_or_nothing()
        {
            // The empty statement in the middle is accepted along with the two inserts.
            dh.ExecuteSQLTran("insert into barcode values ('WT1', 1)", "", "insert into barcode values ('WT2', 2)");
            // WT3 comes first and then the insert into a missing table fails, so WT3 must not be
            // left behind. Only WT1 and WT2 remain.
            Exception e = Assert.ThrowsAny<Exception>(() => dh.ExecuteSQLTran("insert into barcode values ('WT3', 3)", "insert into no_such_table values (1)"));
            Assert.Contains("no_such_table", e.Message);
            Assert.Equal("WT1,WT2", Rows("barcode", "bar_code", "bar_code like 'WT%'"));
        }

        [Fact]
        public void Array_bound_writes_run_once_per_item()
        {
            // The first array lists the parameter names and each later array gives one parameter's
            // values. Items pair up by position: 301 with 甲 and 302 with 乙.
            dh.BatchInsert("insert into qua_checkitem values (:id, :kind)", new object[] { "id", "kind" }, new object[] { "301", "302" }, new object[] { "甲", "乙" });
            dh.BatchInsertDataTable("insert into qua_checkitem values (:id, :kind)", new[] { "id", "kind" }, new object[] { "303", "304" }, new object[] { "丙", "丁" });
            Assert.Equal("甲,乙,丙,丁", Rows("qua_checkitem", "ci_kind", "ci_id between 301 and 309"));
            // Deleting ids 302 and 303 leaves 甲 for 301 and 丁 for 304.
            dh.DeleteDataByID("qua_checkitem", "ci_id", new[] { "302", "303" });
            Assert.Equal("甲,丁", Rows("qua_checkitem", "ci_kind", "ci_id between 301 and 309"));
        }

        [Fact]
        public void UpDateTableByCondition_inserts_new_rows_and_writes_edited_rows_by_key()
        {
            Db.Run("insert into craft values (311, 'UT1')", "insert into craft values (312, 'UT2')");
            // The extra column x exists only in the DataTable, not in craft.
            DataTable dt = Db.Rows("select cr_id, cr_code, 'x' extra from craft where cr_code like 'UT%' order by cr_id");
            dt.Rows[0]["cr_code"] = "UT1-NEW";
            // A new row with no id is meant to go through the given insert, which takes its id
            // from makebad_seq.
            dt.Rows.Add(DBNull.Value, "UT3", "y");
            dh.UpDateTableByCondition(dt, "Craft", "cr_id", "insert into craft (cr_id, cr_code) values (makebad_seq.nextval, :cr_code)");
            // The call is expected to remove from the DataTable the column that craft lacks.
            Assert.False(dt.Columns.Contains("extra"));
            // Row 311 is written by its key as UT1-NEW, 312 stays UT2, and the added row arrives
            // as UT3.
            Assert.Equal("UT1-NEW,UT2,UT3", Rows("craft", "cr_code", "cr_code like 'UT%'"));
        }

        [Fact]
        public void InsertDataTable_inserts_each_row()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("bar_code");
            dt.Columns.Add("bar_remain", typeof(int));
            dt.Rows.Add("WI1", 3);
            dt.Rows.Add("WI2", 4);
            // Each column of the DataTable is named like a barcode column, so each row lands as
            // one barcode row.
            dh.InsertDataTable(dt, "barcode");
            Assert.Equal("WI1:3,WI2:4", Rows("barcode", "bar_code||':'||bar_remain", "bar_code like 'WI%'"));
        }

        [Fact]
        public void CallProcedure_runs_the_procedure_once_per_value()
        {
            // The procedure is created through ExecuteSql with the "update" type. It inserts one
            // check item per call.
            dh.ExecuteSql("create or replace procedure add_checkitem(p_id varchar2, p_kind varchar2) as begin insert into qua_checkitem values (p_id, p_kind); end;", "update");
            // The two arrays are paired by position, so there are two calls: 321 with 戊 and 322
            // with 己.
            dh.CallProcedure("add_checkitem", new[] { "p_id", "p_kind" }, new[] { "321", "322" }, new[] { "戊", "己" });
            Assert.Equal("戊,己", Rows("qua_checkitem", "ci_kind", "ci_id between 321 and 329"));
        }
    }
}
