/*
 * Wraps a single Oracle connection and offers query, count, insert, update, delete, paging,
 * sequence, stored-procedure and transaction helpers over it. The constructor opens the connection
 * from the configured string or from a static override. Most helpers build SQL text by
 * concatenating table names, field lists and conditions, then put a new OracleCommand into the
 * shared command field. They bind values either positionally as Param0, Param1… through
 * AddParameters or under names parsed from the text after colons, and most reads fill a DataTable
 * through an OracleDataAdapter. Because each call overwrites the shared command field, one
 * instance serves one call at a time; callers create it, call helpers, then Dispose it to close
 * the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.Configuration;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;
namespace MES接口
{
    /// <summary>
    /// Implements IDisposable so that a using block closes the connection the constructor opened.
    /// </summary>
    public class DataHelper : IDisposable
    {
        /// <summary>
        /// Static, so it is shared by every instance; once set to a string that differs from the
        /// configured one, every instance created afterwards connects there instead of to the
        /// default server.
        /// </summary>
        public static string DBConnectionString;    //用于服务器数据切换的全局变量
        /// <summary>
        /// Read from the "MES" entry each time an instance is created; if that entry is absent, the
        /// indexer yields null and the property access throws before the constructor body runs.
        /// </summary>
        private string ConnectionStrings = ConfigurationManager.ConnectionStrings["MES"].ConnectionString;
        OracleConnection connection = null;
        /// <summary>
        /// Replaced by nearly every helper, so a second call made while one is still running would
        /// overwrite the first call's command.
        /// </summary>
        OracleCommand command = null;
        public DataHelper()
        {
            try
            {
                // Null, or equal to the configured string, selects the default server; any other
                // value is used as-is.
                if (DBConnectionString == null || DBConnectionString == ConnectionStrings) //为空则加载默认服务器
                {
                    connection = new OracleConnection(ConnectionStrings);
                }
                else //不为空则使用新的连接字符串连接服务器
                {
                    connection = new OracleConnection(DBConnectionString);
                }
                // Opened here, so every helper assumes an open connection and none of them opens
                // one itself.
                connection.Open();


            }
            catch (Exception ex)
            {
                // The message is written to the console and the same exception is rethrown with
                // its stack intact, so a failed open leaves the caller without an instance.
                Console.WriteLine(ex.Message);
                throw;
            }
        }
        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        public void Dispose()
        {
            // Only the connection is disposed here; the last command stored in the shared field is
            // left as it is.
            connection.Dispose();
        }
        #region 获取表的字段类型
        /// <summary>
        /// 获取表的字段类型
        /// </summary>
        /// <param name="TableName">表明</param>
        /// <returns></returns>
        public DataTable GetColumnDataType(string TableName)
        {
            DataTable dt = new DataTable();
            // COLS is the Oracle dictionary view of the current user's table columns, and unquoted
            // names are stored there in upper case, so upper() lets a lowercase table name match;
            // UpDateTableByCondition reads the Column_Name column of this result.
            command = new OracleCommand("select Column_Name,Data_Type from cols where TABLE_name=upper(:TableName)", connection);
            command.Parameters.Add(new OracleParameter("TableName", OracleDbType.Varchar2, TableName, ParameterDirection.Input));
            OracleDataAdapter da = new OracleDataAdapter(command);
            da.Fill(dt);
            da.Dispose();
            return dt;
        }
        #endregion
        #region  根据表、字段值、查找条件来查找数据
        /// <summary>
        /// 根据表、字段值、查找条件来查找数据
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Field">字段名</param>
        /// <param name="Condition">查询条件</param>
        /// <returns>要查询的数值 例如：where 1=2  返回""  where 1=1  返回第一条数据要查的字段值</returns>
        public Object getFieldDataByCondition(string TableName, string Field, string Condition, params object[] Parameters)
        {
            DataTable myDataTable = new DataTable();

            // Condition is inserted verbatim and must use :Param0, :Param1… in the same order as
            // Parameters, because AddParameters adds them under those names in that order.
            string SQL = "select " + Field + " from " + TableName + " where " + Condition;

            Console.WriteLine(SQL);
            command = new OracleCommand(SQL, connection);
            AddParameters(Parameters);
            OracleDataAdapter da = new OracleDataAdapter();
            da.SelectCommand = command;
            da.Fill(myDataTable);

            // Only the first column of the first row is returned; with no rows the result is an
            // empty string rather than null, and a NULL column comes back as DBNull.Value.
            if (myDataTable.Rows.Count > 0)
            {
                da.Dispose();
                return myDataTable.Rows[0][0];
            }
            else
            {
                return "";
            }
        }
        #endregion
        /// <summary>
        /// Rewrites each '?' into :Param0, :Param1… and binds Parameters[i] to the i-th one as
        /// Varchar2. For example, "select * from t where a=? and b=?" splits into three pieces, so
        /// SQLCount is 2 and the text becomes "select * from t where a=:Param0 and b=:Param1".
        /// Parameters needs at least SQLCount entries. The result is a DataTable, or a string when
        /// the text has no '?', so callers must check the returned type.
        /// </summary>
        public Object ExecutePrintSQL(string SQL, params string[] Parameters)
        {
            string[] SQLS = SQL.Split('?');
            int SQLCount = SQLS.Length - 1;
            if (SQLCount > 0)
            {
                StringBuilder NewSQL = new StringBuilder();
                for (int i = 0; i < SQLCount; i++)
                {
                    NewSQL.Append(SQLS[i] + ":Param" + i);//将sql语句中的?替换成:Param
                }
                // The piece after the last '?' is appended last, so text that follows the final
                // placeholder is kept.
                NewSQL.Append(SQLS[SQLCount]);

                command = new OracleCommand(NewSQL.ToString(), connection);

                for (int i = 0; i < SQLCount; i++)
                {
                    command.Parameters.Add("Param" + i, OracleDbType.Varchar2, Parameters[i], ParameterDirection.Input);
                }
                OracleDataAdapter da = new OracleDataAdapter(command);
                DataTable dt = new DataTable();
                da.Fill(dt);
                command.Dispose();
                da.Dispose();
                return dt;
            }
            // Returned as a plain string instead of a DataTable when the SQL contains no '?'.
            return "参数错误，请检查SQL语句";
        }

        #region 通过条件得到数据库中的记录个数
        /// <summary>
        /// 通过条件得到数据库中的记录个数
        /// </summary>
        /// <param name="TableName">数据库名</param>
        /// <param name="Condition">查找条件</param>
        /// <returns></returns>
        public int getRowCount(string TableName, string Condition, params object[] Parameters)
        {
            DataTable myDataTable = new DataTable();

            // count(1) always yields exactly one row, so the Rows[0] read below exists even when
            // nothing matches, and the value comes back as 0.
            string SQL = "select count(1) from " + TableName + " where " + Condition;

            Console.WriteLine(SQL);
            command = new OracleCommand(SQL, connection);
            AddParameters(Parameters);
            OracleDataAdapter da = new OracleDataAdapter(command);
            da.Fill(myDataTable);
            // The Oracle number is converted through its string form before int.Parse.
            int count = int.Parse(myDataTable.Rows[0][0].ToString());
            return count;
        }
        #endregion

        #region 获得该表的数据数量
        /// <summary>
        /// 获得该表的数据数量
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <returns></returns>
        public int getRowCount(string TableName)
        {
            DataTable myDataTable = new DataTable();

            // Counts every row of the table, with no condition.
            string SQL = "select count(1) from " + TableName;
            command = new OracleCommand(SQL, connection);
            OracleDataAdapter da = new OracleDataAdapter(command);
            da.Fill(myDataTable);
            int count = int.Parse(myDataTable.Rows[0][0].ToString());
            return count;
        }
        #endregion

        #region 通过查找条件从数据库中获得一行数据
        /// <summary>
        /// 通过查找条件从数据库中获得一行数据
        /// </summary>
        /// <param name="TableName">数据库名</param>
        /// <param name="Fields">字段名</param>
        /// <param name="Condition">查找条件，查找时带上top 1</param>
        /// <returns></returns>
        public DataTable getFieldsDataByCondition(string TableName, string[] Fields, string Condition, params object[] Parameters)
        {
            DataTable myDataTable = new DataTable();

            string SQL = "select ";

            SQL += AddField(Fields);
            // " and rownum=1" is appended after the caller's condition, so an OR condition must be
            // wrapped in parentheses; otherwise AND binds tighter and the row limit applies only
            // to its last branch.
            SQL += " from " + TableName + " where " + Condition + " and rownum=1";
            Console.WriteLine(SQL);
            command = new OracleCommand(SQL, connection);
            AddParameters(Parameters);
            OracleDataAdapter da = new OracleDataAdapter(command);
            da.Fill(myDataTable);
            return myDataTable;
        }
        #endregion

        /// <summary>
        /// Turns the rows into one value array per column (values[column][row]) for an array-bound
        /// insert. With columns A and B and three rows, it builds two arrays of three values and
        /// the statement "insert into T (A,B) values (:A,:B)". Column names must therefore match
        /// both the target table's columns and valid bind names. An empty table inserts nothing.
        /// </summary>
        public void InsertDataTable(DataTable DataTable, string TableName)
        {
            string[] fields = new string[DataTable.Columns.Count];
            object[][] values = new object[fields.Length][];
            for (int j = 0; j < fields.Length; j++)
            {
                fields[j] = DataTable.Columns[j].ColumnName;
                values[j] = new object[DataTable.Rows.Count];
            }
            for (int i = 0; i < DataTable.Rows.Count; i++)
            {
                for (int j = 0; j < DataTable.Columns.Count; j++)
                {
                    values[j][i] = DataTable.Rows[i][j];
                }
            }
            if (DataTable.Rows.Count > 0)
            {
                // BatchInsertDataTable binds every array as Varchar2, so each value reaches Oracle
                // as text and Oracle converts it to the column's type.
                BatchInsertDataTable("insert into " + TableName + " (" + string.Join(",", fields) + ") values (:" + string.Join(",:", fields) + ")", fields, values);
            }
        }

        #region 分页获取数据
        /// <summary>
        /// 分页获取数据
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">字段</param>
        /// <param name="CurrentPage">当前页</param>
        /// <param name="PageSize">每页显示数量</param>
        /// <param name="Caller">调用者编号</param>
        /// <param name="condition">查询条件</param>
        /// <returns></returns>
        public DataTable getFieldsDatasByPageing(string TableName, string Fields, int CurrentPage, int PageSize, string Caller, params string[] condition)
        {
            // Fields is a comma-separated list of "expression as alias" entries. The page is cut
            // with nested ROWNUM: for CurrentPage 3 and PageSize 20, the inner query keeps ROWNUM
            // <= 60 and the outer one keeps RN > 40, which returns rows 41 to 60. Only
            // condition[0] is used.
            DataTable myDataTable = new DataTable();

            StringBuilder SQL = new StringBuilder();
            // For "a.code as Code", captions gets "a.code" and fields gets "Code"; the query
            // selects only the expressions, and the aliases are applied to the columns afterwards.
            string[] captions = GetCaptionFromField(Fields);
            string[] fields = GetField(Fields);
            SQL.Append(" select * from (select RowNum RN, A.* from (select ");
            SQL.Append(AddField(captions));
            // Passing no condition becomes a single empty string, which takes the branch without a
            // where clause; after this line condition.Length is never zero.
            if (condition.Length == 0) condition = new string[] { "" };
            if (condition.Length != 0)
            {
                if (condition[0].Trim() != "")
                {
                    SQL.Append(" from " + TableName + " where " + condition[0] + " " +
                    ") A where ROWNUM <=" + CurrentPage * PageSize +
                    ") where RN>" + ((CurrentPage - 1) * PageSize));
                }
                else
                {
                    SQL.Append(" from " + TableName + ") A where ROWNUM <= " + CurrentPage * PageSize + ") where RN> " + ((CurrentPage - 1) * PageSize));
                }
            }

            Console.WriteLine(SQL.ToString());

            command = new OracleCommand(SQL.ToString(), connection);
            OracleDataAdapter da = new OracleDataAdapter(command);
            da.Fill(myDataTable);

            // Drops the RN column added by the paging wrapper, so the remaining column positions
            // line up with the fields and captions arrays.
            myDataTable.Columns.RemoveAt(0);

            foreach (DataColumn item in myDataTable.Columns)
            {
                // Each column is renamed to its alias and given its expression as caption, matched
                // by position.
                item.ColumnName = fields[myDataTable.Columns.IndexOf(item)];
                item.Caption = captions[myDataTable.Columns.IndexOf(item)];
            }

            return myDataTable;
        }
        #endregion

        #region 根据查找条件从数据库中获得数据
        /// <summary>
        /// 根据查找条件从数据库中获得数据
        /// </summary>
        /// <param name="TableName">数据库名</param>
        /// <param name="Fields">字段名</param>
        /// <param name="Condition">查找条件</param>
        /// <returns></returns>
        public DataTable getFieldsDatasByCondition(string TableName, string[] Fields, string Condition, params object[] Parameters)
        {
            // Same as the single-row lookup but without the rownum limit, so every matching row is
            // returned.
            DataTable myDataTable = new DataTable();

            string SQL = "select ";

            SQL += AddField(Fields);
            SQL += " from " + TableName + " where " + Condition;
            Console.WriteLine(SQL);
            command = new OracleCommand(SQL, connection);
            AddParameters(Parameters);
            OracleDataAdapter da = new OracleDataAdapter(command);
            da.Fill(myDataTable);
            return myDataTable;
        }
        #endregion
        #region 从数据库中获得数据
        /// <summary>
        /// 从数据库中获得数据
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">字段名</param>
        /// <returns></returns>
        public DataTable getFieldsDatas(string TableName, string Fields)
        {
            // Fields is a raw select list, and afterwards every column caption is overwritten with
            // the same fixed literal.
            DataTable myDataTable = new DataTable();
            string SQL = "select ";
            SQL += Fields;
            SQL += " from " + TableName;
            command = new OracleCommand(SQL, connection);
            OracleDataAdapter da = new OracleDataAdapter(command);
            da.SelectCommand = command;
            da.Fill(myDataTable);

            foreach (DataColumn dc in myDataTable.Columns)
            {
                dc.Caption = "测试测试";
            }
            da.Dispose();
            return myDataTable;
        }
        #endregion

        #region 使用SQL语句更新到表
        /// <summary>
        /// 使用SQL语句更新到表，内含条件判错
        /// </summary>
        /// <param name="DataTable">表</param>
        /// <param name="TableName">表名</param>
        /// <param name="PrimaryKey">主键的列明</param>
        /// <param name="sql">进行批量新增数据的sql语句</param>
        public void UpDateTableByCondition(DataTable DataTable, string TableName, string PrimaryKey, params string[] sql)
        {
            // Three steps. First, columns the target table lacks are removed. Next, rows with an
            // empty primary key are inserted through sql[0] and removed from the table. Finally,
            // the remaining rows are updated in one array-bound UPDATE keyed on PrimaryKey. The
            // caller's DataTable is changed in place: dropped columns and inserted rows are gone
            // when the method returns.
            if (DataTable == null)
            {
                return;
            }
            //获取表的列类型
            StringBuilder param = new StringBuilder();
            //查出所有字段类型
            DataTable dt = GetColumnDataType(TableName);
            // Builds "#ID#NAME" from the dictionary names; with the "#" appended at the check,
            // this becomes "#ID#NAME#", so a column "name" matches as "#NAME#" and partial names
            // do not.
            for (int k = 0; k < dt.Rows.Count; k++)
            {
                param.Append("#" + dt.Rows[k]["Column_Name"].ToString());
            }
            //删除Datatable不符合该表要求的多余列
            for (int i = DataTable.Columns.Count - 1; i >= 0; i--)
            {
                if (!(param.ToString() + "#").Contains("#" + DataTable.Columns[i].ColumnName.ToUpper() + "#"))
                {
                    DataTable.Columns.RemoveAt(i);
                }
            }


            param.Clear();
            int newRow = 0;
            //判断有几行新的数据
            for (int i = 0; i < DataTable.Rows.Count; i++)
            {
                // DBNull converts to an empty string, so a NULL key also marks the row as new.
                if (DataTable.Rows[i][PrimaryKey] == null || DataTable.Rows[i][PrimaryKey].ToString() == "")
                {
                    newRow++;
                }
            }
            if (sql.Length != 0)
            {
                if (newRow > 0)
                {
                    // Counts the colons in the insert text, and GetParamFromSQL returns the same
                    // number of names; each name must be a DataTable column that survived the
                    // pruning above, or the cell lookup throws.
                    int paramCount = sql[0].Split(':').Length - 1;
                    string[] paramSQL = GetParamFromSQL(sql[0]);
                    string[][] paramValues = new string[paramCount][];
                    //新建和参数相等的newRow行
                    for (int i = 0; i < paramCount; i++)
                    {
                        paramValues[i] = new string[newRow];
                    }
                    int currentNewRow = 0;
                    //取出新添加行的参数值，并从DataTable中移除这些行
                    for (int i = DataTable.Rows.Count - 1; i >= 0; i--)
                    {
                        if (DataTable.Rows[i][PrimaryKey] == null || DataTable.Rows[i][PrimaryKey].ToString() == "")
                        {
                            for (int j = 0; j < paramCount; j++)
                            {
                                paramValues[j][currentNewRow] = DataTable.Rows[i][paramSQL[j]].ToString();
                            }
                            DataTable.Rows.RemoveAt(i);
                            currentNewRow++;
                        }
                    }
                    BatchInsertDataTable(sql[0], paramSQL, paramValues);
                }
            }
            // Each column becomes "caption=:caption"; Caption equals ColumnName unless it was set
            // to something else.
            param.Append("update " + TableName + " set ");
            foreach (DataColumn myDataColumn in DataTable.Columns)
            {
                if (!myDataColumn.DataType.ToString().Equals("System.DateTime"))
                {
                    param.Append(myDataColumn.Caption + "=:" + myDataColumn.Caption + ",");
                }
                else
                {
                    param.Append(myDataColumn.Caption + "=:" + myDataColumn.Caption + ",");
                }
            }
            param.Remove(param.Length - 1, 1);
            // PrimaryKey must be among the remaining columns, because its bind value comes from
            // the column loop below; it appears in both the SET list and the WHERE clause.
            param.Append(" where " + PrimaryKey + "=:" + PrimaryKey);
            command = new OracleCommand(param.ToString(), connection);
            // Binding by name lets the single parameter created for the key column serve both
            // places where it appears in the statement.
            command.BindByName = true;
            OracleDataAdapter da = new OracleDataAdapter(command);
            // One array element per remaining row, so a single execution covers all of them.
            command.ArrayBindCount = DataTable.Rows.Count;
            OracleDbType DbType = OracleDbType.Varchar2;
            #region 增加参数
            for (int i = 0; i < DataTable.Columns.Count; i++)
            {
                object[] Row = new object[DataTable.Rows.Count];
                for (int j = 0; j < DataTable.Rows.Count; j++)
                {
                    DateTime time = DateTime.Now;
                    // A cell whose text parses as a DateTime is sent as a DateTime; the column's
                    // parameter type is whatever the last row decided, because DbType is
                    // reassigned on every row.
                    if (DateTime.TryParse(DataTable.Rows[j][i].ToString(), out time))
                    {
                        Row[j] = time;
                        DbType = OracleDbType.Date;
                    }
                    else
                    {
                        DbType = OracleDbType.Varchar2;
                        Row[j] = DataTable.Rows[j][i];
                    }
                }
                command.Parameters.Add(new OracleParameter(DataTable.Columns[i].Caption, DbType, Row, ParameterDirection.Input));
            }
            #endregion
            da.UpdateCommand = command;
            da.Update(DataTable);
            command.Dispose();
            da.Dispose();
        }
        #endregion

        #region 返回dbfind表格
        /// <summary>
        /// 返回dbfind表格
        /// </summary>
        /// <param name="field">调用的字段</param>
        /// <param name="caller">调用者</param>
        /// <returns></returns>
        public DataTable GetDbFindDataTable(string field, string caller)
        {
            // Reads the lookup configuration for a caller and UI field and returns an empty table
            // whose column names come from ds_dbcaption and whose captions come from ds_findtoui,
            // both '#'-separated; it returns null when no configuration row exists.
            string sql = "select * from dbfindsetui where ds_caller=:caller and ds_whichui=:field";
            //获取有数据库查找配置信息的datatable
            DataTable dt = (DataTable)ExecuteSql(sql, "select", caller, field);
            if (dt.Rows.Count != 0)
            {
                string[] findtoui = dt.Rows[0]["ds_findtoui"].ToString().Split('#');
                string[] title = dt.Rows[0]["ds_dbcaption"].ToString().Split('#');
                for (int i = 0; i < findtoui.Length; i++)
                {
                    // Only the part of each ds_findtoui entry before its first comma is kept as
                    // the caption.
                    findtoui[i] = findtoui[i].Split(',')[0];
                }
                DataTable ResultDataTable = new DataTable();
                // ds_findtoui needs at least as many entries as ds_dbcaption, since both are
                // indexed by i.
                for (int i = 0; i < title.Length; i++)
                {
                    ResultDataTable.Columns.Add(title[i]);
                    ResultDataTable.Columns[i].Caption = findtoui[i];
                }
                return ResultDataTable;
            }
            return null;
        }
        #endregion

        #region 返回配置过的表
        /// <summary>
        /// 返回配置过的表
        /// </summary>
        /// <param name="Caller">调用</param>
        /// <param name="Type">表类型</param>
        /// <param name="condition">字段条件</param>
        /// <returns></returns>
        public DataTable GetConfigureData(string Caller, string Type, string condition)
        {
            // Type selects the configuration table and its field, caption and table columns:
            // DATALIST, FORM or DETAILGRID, compared case-insensitively. Any other value leaves
            // the query text empty. The configured fields are then selected from the table named
            // in the first configuration row, with condition appended verbatim.
            DataTable dt = new DataTable();
            StringBuilder sql = new StringBuilder();
            string field = "";
            string caption = "";
            string table = "";
            switch (Type.ToUpper())
            {
                case "DATALIST":
                    field = "dld_field";
                    caption = "dld_caption";
                    table = "dld_table";
                    sql.Append("select * from datalistdetail where dld_caller=:Caller");
                    break;
                case "FORM":
                    field = "fd_field";
                    caption = "fd_caption";
                    table = "fd_table";
                    sql.Append("select * from formdetail where fd_foid=( select fo_id from form where fo_caller=:Caller)");
                    break;
                case "DETAILGRID":
                    field = "dg_field";
                    caption = "dg_caption";
                    table = "dg_table";
                    sql.Append("select * from detailgrid  where dg_caller=:Caller");
                    break;
            }
            command = new OracleCommand(sql.ToString(), connection); OracleDataAdapter da = new OracleDataAdapter(command);
            command.Parameters.Add(new OracleParameter("Caller", OracleDbType.Varchar2, Caller, ParameterDirection.Input));
            da.Fill(dt);
            sql.Clear();
            sql.Append("select ");
            // One entry per configuration row; since the configuration query has no ORDER BY,
            // column order follows the order in which the database returns those rows.
            string[] headers = new string[dt.Rows.Count];
            string[] captions = new string[dt.Rows.Count];
            foreach (DataRow myDataRow in dt.Rows)
            {
                headers[dt.Rows.IndexOf(myDataRow)] = myDataRow[caption].ToString();
                captions[dt.Rows.IndexOf(myDataRow)] = myDataRow[field].ToString();
                sql.Append(myDataRow[field] + ",");
            }
            // Reading dt.Rows[0] requires at least one configuration row for the caller; Remove
            // drops the trailing comma left by the loop.
            string SQL = sql.Remove(sql.Length - 1, 1).ToString() + " from " + dt.Rows[0][table] + " where " + condition;
            DataTable ResultDataTable = (DataTable)ExecuteSql(SQL, "select");
            for (int i = 0; i < headers.Length; i++)
            {
                // ColumnName is set from the caption column and Caption from the field column,
                // matched to result columns by position.
                ResultDataTable.Columns[i].ColumnName = headers[i];
                ResultDataTable.Columns[i].Caption = captions[i];
            }
            return ResultDataTable;
        }
        /// <summary>
        /// 返回配置过的表
        /// </summary>
        /// <param name="Caller">调用</param>
        /// <param name="Type">表类型</param>
        /// <returns></returns>
        public DataTable GetConfigureData(string Caller, string Type)
        {
            // Same as the overload above but selects every row of the configured table, with no
            // where clause.
            DataTable dt = new DataTable();
            StringBuilder sql = new StringBuilder();
            string field = "";
            string caption = "";
            string table = "";
            switch (Type.ToUpper())
            {
                case "DATALIST":
                    field = "dld_field";
                    caption = "dld_caption";
                    table = "dld_table";
                    sql.Append("select * from datalistdetail where dld_caller=:Caller");
                    break;
                case "FORM":
                    field = "fd_field";
                    caption = "fd_caption";
                    table = "fd_table";
                    sql.Append("select * from formdetail where fd_foid=( select fo_id from form where fo_caller=:Caller)");
                    break;
                case "DETAILGRID":
                    field = "dg_field";
                    caption = "dg_caption";
                    table = "dg_table";
                    sql.Append("select * from detailgrid  where dg_caller=:Caller");
                    break;
            }
            command = new OracleCommand(sql.ToString(), connection);
            command.Parameters.Add(new OracleParameter("Caller", OracleDbType.Varchar2, Caller, ParameterDirection.Input));
            OracleDataAdapter da = new OracleDataAdapter(command);
            da.Fill(dt);
            sql.Clear();
            sql.Append("select ");
            string[] headers = new string[dt.Rows.Count];
            string[] captions = new string[dt.Rows.Count];
            foreach (DataRow myDataRow in dt.Rows)
            {
                headers[dt.Rows.IndexOf(myDataRow)] = myDataRow[caption].ToString();
                captions[dt.Rows.IndexOf(myDataRow)] = myDataRow[field].ToString();
                sql.Append(myDataRow[field] + ",");
            }
            string SQL = sql.Remove(sql.Length - 1, 1).ToString() + " from " + dt.Rows[0][table];
            DataTable ResultDataTable = (DataTable)ExecuteSql(SQL, "select");
            for (int i = 0; i < headers.Length; i++)
            {
                ResultDataTable.Columns[i].ColumnName = headers[i];
                ResultDataTable.Columns[i].Caption = captions[i];
            }
            da.Dispose();
            command.Dispose();
            return ResultDataTable;
        }
        #endregion

        #region 检查是否存在
        /// <summary>
        /// 检查是否存在
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Condition">条件</param>
        /// <returns></returns>
        public bool CheckExist(string TableName, string Condition, params object[] Parameters)
        {
            // Returns true when at least one row matches; Condition uses :Param0… bound from
            // Parameters.
            string sql = "select count(1) from " + TableName + " where " + Condition;
            command = new OracleCommand(sql, connection);
            AddParameters(Parameters);
            OracleDataAdapter da = new OracleDataAdapter(command);
            DataTable dt = new DataTable();
            Console.WriteLine(sql);
            da.Fill(dt);
            if (int.Parse(dt.Rows[0][0].ToString()) > 0)
            {
                command.Dispose();
                da.Dispose();
                return true;
            }
            else
            {
                command.Dispose();
                da.Dispose();
                return false;
            }
        }
        #endregion
        #region 执行SQL语句
        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="SQL">要执行的SQL语句</param>
        /// <param name="Type">类型，增删改查</param>
        /// <param name="names">参数：要替换变量名 格式公用 : 添加sql语句时保证变量个数和names的长度一致</param>
        /// <returns></returns>
        public object ExecuteSql(string SQL, string Type, params object[] names)
        {
            // Bind names are taken from the text after each colon, up to the next space or comma.
            // For "where code=:Code and caller=:Caller", the pieces after the colons give "Code"
            // and "Caller". Values in names are attached in that order. Any colon counts,
            // including one inside a quoted literal. names needs at least as many entries as
            // colons.
            object executeResult = null;
            command = new OracleCommand(SQL, connection);
            if (names.Length != 0)
            {
                string[] parmName = SQL.Split(':');
                StringBuilder[] stringParam = new StringBuilder[parmName.Length - 1];
                for (int i = 0; i < parmName.Length - 1; i++)
                {
                    char[] paramSplits = parmName[i + 1].ToCharArray();
                    stringParam[i] = new StringBuilder();
                    for (int j = 0; j < paramSplits.Length; j++)
                    {
                        if (paramSplits[j] != ' ' && paramSplits[j] != ',')
                        {
                            stringParam[i].Append(paramSplits[j]);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                for (int i = 0; i < stringParam.Length; i++)
                {
                    command.Parameters.Add(new OracleParameter(stringParam[i].ToString(), OracleDbType.Varchar2, names[i], ParameterDirection.Input));
                }
            }
            Console.WriteLine(SQL);
            // SELECT returns a filled DataTable; DELETE and UPDATE return the affected-row count;
            // INSERT executes and returns null; any other Type returns null without executing.
            switch (Type.ToUpper())
            {
                case "SELECT":
                    executeResult = new DataTable();
                    OracleDataAdapter da = new OracleDataAdapter(command);
                    da.Fill((DataTable)executeResult);
                    da.Dispose();
                    break;
                case "DELETE":
                    executeResult = command.ExecuteNonQuery();
                    break;
                case "UPDATE":
                    executeResult = command.ExecuteNonQuery();
                    break;
                case "INSERT":
                    command.ExecuteNonQuery();
                    break;
            }

            command.Dispose();
            return executeResult;
        }

        #endregion

        /// <summary>
        /// Every '?' becomes the same text ":Param", no values are bound, and the statement really
        /// runs, so a database error reaches the caller as an exception.
        /// </summary>
        public void CheckSQL(string SQL)
        {
            SQL = SQL.Replace("?", ":Param");
            command = new OracleCommand(SQL, connection);
            command.ExecuteNonQuery();
            command.Dispose();
        }

        #region 获得该表不重复的数据
        /// <summary>
        /// 获得该表不重复的数据数量
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <returns></returns>
        public int GetDistinctRowCount(string TableName, string Field)
        {
            DataTable myDataTable = new DataTable();

            // COUNT(DISTINCT) skips NULL values, so rows whose field is NULL are not counted.
            string SQL = "select count(distinct " + Field + ") from " + TableName;
            Console.WriteLine(SQL);
            OracleDataAdapter da = new OracleDataAdapter(new OracleCommand(SQL, connection));
            da.Fill(myDataTable);
            return int.Parse(myDataTable.Rows[0][0].ToString()); //返回搜索的数量
        }
        #endregion

        #region  联系人编号管理：根据调用者调用，获取当前可用的获取当前可用的number,并修改编辑器中的值
        /// <summary>
        /// 根据调用者调用，获取当前可用的获取当前可用的number,并修改编辑器中的值
        /// </summary>
        /// <param name="Caller">调用者编号</param>
        /// <returns></returns>
        public string GetSerialNumberByCaller(string Caller)
        {
            // Single quotes are doubled so the caller text stays one SQL literal; a null Caller is
            // treated as empty.
            string escapedCaller = (Caller ?? "").Replace("'", "''");
            // The value read before the increment is returned; if no MaxNumbers row exists, the
            // lookup yields "" and the update touches nothing, so "" is returned.
            string SerialNumber = getFieldDataByCondition("MaxNumbers", "mn_number", "mn_tablename='" + escapedCaller + "'").ToString();
            UpdateByCondition("MaxNumbers", "mn_number=mn_number+1", "mn_tablename='" + escapedCaller + "'");
            return SerialNumber;
        }
        #endregion
        #region 批量删除数据
        /// <summary>
        /// 批量删除数据
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="ID">通过与DeleteID比较，来批量删除数据</param>
        /// <param name="DeleteID">数组型删除项</param>
        public void DeleteDataByID(string TableName, string ID, string[] DeleteID)
        {
            // Array binding runs the delete once per element in one round trip, binding each value
            // as a Long; for {"3","7"}, the rows whose ID column equals 3 and those equal to 7 are
            // deleted.
            string SQL = "delete from " + TableName + " where " + ID + " =:DeleteID";
            command = new OracleCommand(SQL, connection);
            command.ArrayBindCount = DeleteID.Length;
            command.Parameters.Add(new OracleParameter("DeleteID", OracleDbType.Long, DeleteID, ParameterDirection.Input));
            command.ExecuteNonQuery();
            command.Dispose();
        }
        #endregion
        //获取SEQ
        public string GetSEQ(string SeqName)
        {
            // NEXTVAL advances the sequence on every call, even if the returned value is never
            // used.
            DataTable dt = (DataTable)ExecuteSql("SELECT " + SeqName + ".NEXTVAL FROM DUAL", "select");
            return dt.Rows[0][0].ToString();
        }

        #region 批量新增数据
        /// <summary>
        /// 批量新增数据
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="names">names[0]参数名称 names[1]值数组</param>
        public void BatchInsert(string sql, params object[][] names)
        {
            // names[0] lists the parameter names, and names[1] onward holds one value array per
            // name in the same order. For names = {{"A","B"}, {1,2,3}, {"x","y","z"}}, three rows
            // are inserted. The row count comes from names[1], so every value array must have that
            // length.
            command = new OracleCommand(sql, connection);
            command.ArrayBindCount = names[1].Length;
            Console.WriteLine(sql);
            for (int i = 1; i <= names[0].Length; i++)
            {
                command.Parameters.Add(new OracleParameter(names[0][i - 1].ToString(), OracleDbType.Varchar2, names[i], ParameterDirection.Input));
            }
            command.ExecuteNonQuery();
            command.Dispose();
        }

        /// <summary>
        /// 批量新增数据
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="param">参数</param>
        /// <param name="param1">数据</param>
        public void BatchInsertDataTable(string sql, string[] param, params object[][] param1)
        {
            // param[i] is paired with param1[i], and the row count comes from param1[0]; all
            // arrays must share that length.
            command = new OracleCommand(sql, connection);
            command.ArrayBindCount = param1[0].Length;

            for (int i = 0; i < param.Length; i++)
            {
                command.Parameters.Add(new OracleParameter(param[i], OracleDbType.Varchar2, param1[i], ParameterDirection.Input));
            }
            command.ExecuteNonQuery();
            command.Dispose();
        }
        #endregion

        #region 获得数据列表
        /// <summary>
        /// 获得数据列表
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Caller">调用者</param>
        /// <returns></returns>
        public string GetDataList(string TableName, string Caller)
        {
            DataTable dt = new DataTable();
            // listagg joins the caller's dld_field values with commas in dld_id order; the
            // aggregate always returns one row, and with no matches its NULL becomes "" through
            // ToString.
            string sql = " select listagg(dld_field,',') within group (order by dld_id)  from datalistdetail where dld_caller=:Caller";
            command = new OracleCommand(sql, connection);
            command.Parameters.Add(new OracleParameter("Caller", OracleDbType.Varchar2, Caller, ParameterDirection.Input));
            OracleDataAdapter da = new OracleDataAdapter(command);
            da.Fill(dt);
            command.Dispose();
            return dt.Rows[0][0].ToString();
        }
        #endregion

        /// <summary>
        /// Returns the Data column of the first matching configs row, or an empty string when none
        /// matches.
        /// </summary>
        public object GetConfig(string Code, string Caller)
        {
            string sql = "select * from configs where code=:Code and caller=:Caller";
            DataTable dt = (DataTable)ExecuteSql(sql, "select", Code, Caller);
            if (dt.Rows.Count == 0)
            {
                return "";
            }
            else
            {
                return dt.Rows[0]["Data"];
            }
        }
        /// <summary>
        /// Takes (name, type) rows, such as those from GetColumnDataType, and builds a one-row
        /// sample table with one column per input row. NUMBER, VARCHAR2, DATE, FLOAT and CLOB get
        /// sample values; other types stay DBNull. Columns added by name are string columns, so 0
        /// is stored as "0". A repeated column name throws on Columns.Add.
        /// </summary>
        public DataTable DataTypeColumnToDataTable(DataTable dt)
        {
            DataTable result = new DataTable();
            // The row is added before any column exists; columns added later extend it, and the
            // row's index of each input row equals the new column's index.
            result.Rows.Add();
            foreach (DataRow dr in dt.Rows)
            {
                result.Columns.Add(dr[0].ToString());
                int index = dt.Rows.IndexOf(dr);
                if (dr[1].ToString() == "NUMBER")
                {
                    result.Rows[0][index] = 0;
                }
                if (dr[1].ToString() == "VARCHAR2")
                {
                    result.Rows[0][index] = "这是一段文字";
                }
                if (dr[1].ToString() == "DATE")
                {
                    result.Rows[0][index] = DateTime.Now.ToString("yyyy-MM-dd");
                }
                if (dr[1].ToString() == "FLOAT")
                {
                    result.Rows[0][index] = 1.00;
                }
                if (dr[1].ToString() == "CLOB")
                {
                    result.Rows[0][index] = "一段长文字";
                }

            }
            return result;
        }
        #region 根据条件批量修改字段
        /// <summary>
        /// Both update and condition are inserted verbatim; placeholders must be :Param0… in the
        /// order of Parameters.
        /// </summary>
        public void UpdateByCondition(string TableName, string update, string condition, params object[] Parameters)
        {
            string SQL = "update " + TableName + " set " + update + " where " + condition;
            Console.WriteLine(SQL);
            command = new OracleCommand(SQL, connection);
            AddParameters(Parameters);

            command.ExecuteNonQuery();
            command.Dispose();
        }
        #endregion

        #region 调用存储过程
        /// <summary>
        /// 调用存储过程
        /// </summary>
        /// <param name="ProcedureName">存储过程名</param>
        /// <param name="param">参数  param[0]参数名数组 param[1]值数组</param>
        public void CallProcedure(string ProcedureName, params string[][] param)
        {
            // param[0] holds the parameter names and param[1] onward the value arrays, so the
            // procedure runs once per array element. With an empty param[0] it runs once without
            // parameters, but param must still contain that first element.
            command = new OracleCommand(ProcedureName, connection);
            command.CommandType = CommandType.StoredProcedure;
            if (param[0].Length > 0)
            {
                command.ArrayBindCount = param[1].Length;
                for (int i = 1; i <= param[0].Length; i++)
                {
                    command.Parameters.Add(new OracleParameter(param[0][i - 1], OracleDbType.Varchar2, param[i], ParameterDirection.Input));
                }
            }
            command.ExecuteNonQuery();
            command.Dispose();
        }
        #endregion

        #region 执行sql语句集合
        /// <summary>
        /// 带事务执行SQL语句
        /// </summary>
        /// <param name="SQL">可执行SQL语句集合</param>
        public void ExecuteSQLTran(params string[] SQL)
        {
            // All non-empty statements run in one transaction and commit together. Only
            // OracleException is caught, which rolls back and rethrows a plain Exception carrying
            // just the message, so the Oracle error type and number are not kept.
            OracleTransaction trans = connection.BeginTransaction();
            command = new OracleCommand();
            command.Connection = connection;
            command.Transaction = trans;
            try
            {
                foreach (string insertSql in SQL)
                {
                    if (!string.IsNullOrEmpty(insertSql))
                    {
                        command.CommandText = insertSql;
                        command.ExecuteNonQuery();
                    }
                }
                trans.Commit();
            }
            catch (OracleException e)
            {
                trans.Rollback();
                throw new Exception(e.Message);
            }
        }
        #endregion

        #region UI/DB列表

        #region 按位置绑定参数
        /// <summary>
        /// 按位置绑定条件中的参数
        /// </summary>
        /// <param name="Parameters">参数值，与SQL语句中变量的顺序一致</param>
        private void AddParameters(object[] Parameters)
        {
            // Must run after the command is created. The names are Param0, Param1…, and since the
            // command binds by position unless BindByName is set, the i-th value goes to the i-th
            // placeholder in the text.
            for (int i = 0; i < Parameters.Length; i++)
            {
                command.Parameters.Add(new OracleParameter("Param" + i, OracleDbType.Varchar2, Parameters[i], ParameterDirection.Input));
            }
        }
        #endregion

        #region 拼接字段
        /// <summary>
        /// 拼接字段
        /// </summary>
        /// <param name="Fields">字段</param>
        /// <returns>字符串格式，以逗号连接各个属性</returns>
        private string AddField(string[] Fields)
        {
            // Produces " a,b" for {"a","b"}; an empty array gives "", since only the leading space
            // is removed.
            string Added = " ";
            foreach (string str in Fields)
            {
                Added += str + ",";
            }
            return Added.Substring(0, Added.Length - 1);
        }
        #endregion

        #region 从字段中获取as之前的部分
        /// <summary>
        /// 从字段中获取as之前的部分
        /// </summary>
        /// <param name="field">字段</param>
        /// <returns>as之前的字段表达式</returns>
        private static string[] GetCaptionFromField(string field)
        {
            // Keeps the text before the last "as". Entries are split on commas, so an expression
            // containing a comma is cut apart, and an alias containing the letters "as" moves the
            // cut point.
            string[] result = field.Split(',');
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = result[i].Substring(0, result[i].LastIndexOf("as")).Trim();
            }
            return result;
        }
        #endregion

        #region 从字段中获取字段
        /// <summary>
        /// 从字段中获取字段
        /// </summary>
        /// <param name="field">字段</param>
        /// <returns>返回列名</returns>
        private static string[] GetField(string field)
        {
            // Keeps the trimmed text after the last "as"; "a.code as Code" yields "Code".
            string[] result = field.Split(',');
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = result[i].Substring(result[i].LastIndexOf("as") + 2, result[i].Length - result[i].LastIndexOf("as") - 2).Trim();
            }
            return result;
        }
        #endregion
        #region 将sql中的变量取出
        /// <summary>
        /// 将sql中的变量取出
        /// </summary>
        /// <param name="SQL">要处理的SQL语句</param>
        /// <returns>batchInsertDataTable函数参数1 ，paramSQL</returns>
        public static string[] GetParamFromSQL(string SQL)
        {
            // Like the parsing in ExecuteSql, but a name also ends at ')'. "insert into t (a,b)
            // values (:a,:b)" splits on ':' into pieces beginning "a," and "b)", giving the names
            // "a" and "b". UpDateTableByCondition uses these names to pick the matching DataTable
            // columns.
            string[] param = SQL.Split(':');
            StringBuilder[] sb = new StringBuilder[param.Length - 1];
            string[] paramArray = new string[param.Length - 1];
            for (int i = 0; i < param.Length - 1; i++)
            {
                char[] paramSplit = param[i + 1].ToCharArray();
                sb[i] = new StringBuilder();
                for (int j = 0; j < paramSplit.Length; j++)
                {
                    if (paramSplit[j] != ' ' && paramSplit[j] != ',' && paramSplit[j] != ')')
                    {
                        sb[i].Append(paramSplit[j]);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            for (int i = 0; i < param.Length - 1; i++)
            {
                paramArray[i] = sb[i].ToString();
            }
            return paramArray;
        }
        #endregion

        #endregion

    }
}
