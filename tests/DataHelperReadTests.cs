/*
 * Checks DataHelper's reads against a small set of rows that the static constructor writes once:
 * three step rows, the configuration rows that give fields their captions for the DL, FM, DG and
 * DF screens, one config value and one number counter. Every test reads through the shared Db.dh,
 * so counts such as three step rows hold only while no other test writes step rows. Tests run one
 * at a time because of the CollectionBehavior setting in Db.cs. The last test swaps the static
 * connection string and always restores it.
 */
using System;
using System.Data;
using System.Linq;
using MES接口;
using Xunit;

namespace MES接口.Tests
{
    public class DataHelperReadTests
    {
        /// <summary>
        /// The DataHelper shared through Db; reaching it runs Db's static constructor first, which
        /// creates a LogicHandler once.
        /// </summary>
        static readonly DataHelper dh = Db.dh;

        static DataHelperReadTests()
        {
            // The DL rows are written second-number first, and GetConfigureData is later expected
            // to give 返工工序 ahead of 工序, the order these rows are written in. The DH!Number counter
            // starts at 41 so the counter test can expect 41 and then 42.
            Db.Run("insert into step values ('S1', 'R1')", "insert into step values ('S2', 'R2')", "insert into step values ('S3', 'R2')",
                "insert into datalistdetail values (2, 'DL', 'st_rstepcode', '返工工序', 'step')", "insert into datalistdetail values (1, 'DL', 'st_code', '工序', 'step')",
                "insert into form values (7, 'FM')", "insert into formdetail values (7, 'st_code', '工序', 'step')",
                "insert into detailgrid values ('DG', 'st_rstepcode', '返工工序', 'step')",
                "insert into dbfindsetui values ('DF', 'F1', 'st_code,a#st_rstepcode,b', '工序#返工工序', 'step')",
                "insert into configs values ('C1', 'DH', 'V1')", "insert into maxnumbers values ('DH!Number', 41)");
        }

        static string Column(DataTable dt, int column)
        {
            // Joins one column of every row with commas. For example, column 1 of the step table
            // gives "R1,R2,R2".
            return string.Join(",", dt.Rows.Cast<DataRow>().Select(r => r[column]));
        }

        [Fact]
        public void Reads_a_value_a_row_rows_and_counts()
        {
            // A condition that matches nothing ("1=2") is expected to give an empty string, not
            // null.
            Assert.Equal("R2", dh.getFieldDataByCondition("step", "st_rstepcode", "st_code='S2'"));
            Assert.Equal("", dh.getFieldDataByCondition("step", "st_rstepcode", "1=2"));
            // The single-row read gives only S2, but the plural read on the next line gives both
            // S2 and S3 for the same condition.
            Assert.Equal("S2", Column(dh.getFieldsDataByCondition("step", new[] { "st_code", "st_rstepcode" }, "st_rstepcode='R2'"), 0));
            Assert.Equal("S2,S3", Column(dh.getFieldsDatasByCondition("step", new[] { "st_code", "st_rstepcode" }, "st_rstepcode='R2'"), 0));
            Assert.Equal("R1,R2,R2", Column(dh.getFieldsDatas("step", "st_code,st_rstepcode"), 1));
            Assert.Equal(3, dh.getRowCount("step"));
            Assert.Equal(2, dh.getRowCount("step", "st_rstepcode='R2'"));
            Assert.True(dh.CheckExist("step", "st_code='S1'"));
            Assert.False(dh.CheckExist("step", "st_code='S9'"));
            // R1 and R2 are the two distinct st_rstepcode values among the three rows.
            Assert.Equal(2, dh.GetDistinctRowCount("step", "st_rstepcode"));
            // AddField is expected to put a leading space before the comma-joined names.
            Assert.Equal(" a,b", LogicHandler.AddField(new[] { "a", "b" }));
        }

        [Fact]
        public void GetColumnDataType_answers_oracle_type_names_in_any_case()
        {
            DataTable types = dh.GetColumnDataType("MessageLog");
            // Only the first three columns of MessageLog are compared, with their type names in
            // Oracle's upper case.
            Assert.Equal("ML_ID:NUMBER,ML_DATE:DATE,ML_MAN:VARCHAR2", string.Join(",", types.Rows.Cast<DataRow>().Take(3).Select(r => r["Column_Name"] + ":" + r["Data_Type"])));
        }

        [Fact]
        public void ExecutePrintSQL_binds_question_marks_in_order()
        {
            // The ? marks take the values in order: st_rstepcode='R2' and st_code<>'S2' leave only
            // S3. With no values, the call returns a message string instead of a DataTable.
            Assert.Equal("S3", Column((DataTable)dh.ExecutePrintSQL("select st_code from step where st_rstepcode=? and st_code<>?", "R2", "S2"), 0));
            Assert.Equal("参数错误，请检查SQL语句", dh.ExecutePrintSQL("select st_code from step"));
        }

        [Fact]
        public void getFieldsDatasByPageing_answers_a_page_named_by_the_aliases()
        {
            // Page 2 of size 2 over S1, S2, S3 holds only S3. Each alias becomes a column name and
            // its source field becomes the caption.
            DataTable page = dh.getFieldsDatasByPageing("step", "st_code as code,st_rstepcode as next", 2, 2, "DH", "st_code like 'S%'");
            Assert.Equal("code:st_code,next:st_rstepcode", string.Join(",", page.Columns.Cast<DataColumn>().Select(c => c.ColumnName + ":" + c.Caption)));
            Assert.Equal("S3", Column(page, 0));
            // A blank condition (" ") and a missing condition are both expected to filter nothing.
            Assert.Equal("S1,S2", Column(dh.getFieldsDatasByPageing("step", "st_code as code", 1, 2, "DH", " "), 0));
            Assert.Equal("S3", Column(dh.getFieldsDatasByPageing("step", "st_code as code", 2, 2, "DH"), 0));
        }

        [Fact]
        public void GetConfigureData_answers_the_configured_fields_under_their_captions()
        {
            DataTable list = dh.GetConfigureData("DL", "DataList", "st_code='S1'");
            // Each column is named by its caption and carries the field name as its Caption. The
            // condition st_code='S1' leaves one row, whose rework step is R1.
            Assert.Equal("返工工序:st_rstepcode,工序:st_code", string.Join(",", list.Columns.Cast<DataColumn>().Select(c => c.ColumnName + ":" + c.Caption)));
            Assert.Equal("R1", list.Rows.Cast<DataRow>().Single()["返工工序"]);
            Assert.Equal("S1,S2,S3", Column(dh.GetConfigureData("FM", "FORM"), 0));
            Assert.Equal("R2,R2", Column(dh.GetConfigureData("DG", "DETAILGRID", "st_rstepcode='R2'"), 0));
            DataTable find = dh.GetDbFindDataTable("F1", "DF");
            Assert.Equal("工序:st_code,返工工序:st_rstepcode", string.Join(",", find.Columns.Cast<DataColumn>().Select(c => c.ColumnName + ":" + c.Caption)));
            // An unknown find code (F9) is expected to give null rather than an empty table.
            Assert.Null(dh.GetDbFindDataTable("F9", "DF"));
            Assert.Equal("st_code,st_rstepcode", dh.GetDataList("step", "DL"));
            Assert.Equal("V1", dh.GetConfig("C1", "DH"));
            // A missing config key gives an empty string.
            Assert.Equal("", dh.GetConfig("C9", "DH"));
        }

        [Fact]
        public void Numbers_move_on_by_one()
        {
            // The counter answers its stored value and then moves on by one, so 41 comes first and
            // 42 second.
            Assert.Equal("41", dh.GetSerialNumberByCaller("DH!Number"));
            Assert.Equal("42", dh.GetSerialNumberByCaller("DH!Number"));
            // Two reads of the same sequence are expected to differ by exactly one.
            Assert.Equal(long.Parse(dh.GetSEQ("messagelog_seq")) + 1, long.Parse(dh.GetSEQ("messagelog_seq")));
        }

        [Fact]
        public void DataTypeColumnToDataTable_and_GetParamFromSQL()
        {
            DataTable types = new DataTable();
            types.Columns.Add("Column_Name");
            types.Columns.Add("Data_Type");
            foreach (string type in new[] { "NUMBER", "VARCHAR2", "FLOAT", "CLOB" })
            {
                types.Rows.Add("C_" + type, type);
            }
            DataTable sample = dh.DataTypeColumnToDataTable(types);
            // The sample row has one value per type, in the order of the type rows: NUMBER gives
            // 0, VARCHAR2 这是一段文字, FLOAT 1 and CLOB 一段长文字.
            Assert.Equal("0|这是一段文字|1|一段长文字", string.Join("|", sample.Rows[0].ItemArray));
            // Placeholder names come back without their colons, in the order they appear in the
            // SQL.
            Assert.Equal(new[] { "a", "b" }, DataHelper.GetParamFromSQL("insert into t (x, y) values (:a, :b)"));
        }

        [Fact]
        public void A_new_DataHelper_connects_with_DBConnectionString()
        {
            DataHelper.DBConnectionString = "Data Source=127.0.0.1:3391/mes;User Id=mes;Password=wrong";
            try
            {
                // A wrong password must make the first read fail.
                Assert.ThrowsAny<Exception>(() => new DataHelper().getRowCount("step"));
            }
            finally
            {
                // The finally block restores null even if the assertion fails. Otherwise the bad
                // string would stay in the static field and break every later test that makes a
                // new DataHelper.
                DataHelper.DBConnectionString = null;
            }
            // After the reset to null, a new DataHelper is expected to reach the test database
            // again and count the three step rows.
            Assert.Equal(3, new DataHelper().getRowCount("step"));
        }
    }
}
