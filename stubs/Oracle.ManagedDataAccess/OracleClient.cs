// Stand-in for Oracle's ODP.NET client (Oracle.ManagedDataAccess.Client), which NuGet does not serve for
// .NET Framework and which needs an Oracle server. It has only the members that MES接口 calls and hands each
// statement to MariaDB in sql_mode=ORACLE through MySqlConnector: ":name" placeholders are bound by position
// (by name when BindByName is set), an array-bound command runs once per item, and the two Oracle forms that
// MariaDB does not parse (listagg ... within group, update ... set (a, b) = (select ...)) are rewritten.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType { Date, Long, Varchar2 }

    public sealed class OracleException : DbException
    {
        internal OracleException(string message, Exception inner) : base(message, inner) { }
    }

    public sealed class OracleConnection
    {
        internal readonly MySqlConnection Connection;

        /// <param name="connectionString">as ODP.NET takes it: "Data Source=host:port/database;User Id=...;Password=..."</param>
        public OracleConnection(string connectionString)
        {
            DbConnectionStringBuilder given = new DbConnectionStringBuilder { ConnectionString = connectionString };
            Match source = Regex.Match((string)given["Data Source"], @"^(?://)?([^:/]+)(?::(\d+))?/(.+)$");
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder
            {
                Server = source.Groups[1].Value,
                Port = source.Groups[2].Success ? uint.Parse(source.Groups[2].Value) : 1521,
                Database = source.Groups[3].Value,
                UserID = (string)given["User Id"],
                Password = (string)given["Password"],
                SslMode = MySqlSslMode.None,
            };
            Connection = new MySqlConnection(builder.ConnectionString);
        }

        public void Open()
        {
            Connection.Open();
            new MySqlCommand("set session sql_mode='ORACLE'", Connection).ExecuteNonQuery();
        }

        public OracleTransaction BeginTransaction()
        {
            return new OracleTransaction(Connection.BeginTransaction());
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    public sealed class OracleTransaction
    {
        internal readonly MySqlTransaction Transaction;

        internal OracleTransaction(MySqlTransaction transaction)
        {
            Transaction = transaction;
        }

        public void Commit()
        {
            Transaction.Commit();
        }

        public void Rollback()
        {
            Transaction.Rollback();
        }
    }

    public sealed class OracleParameter
    {
        internal readonly string Name;
        internal readonly object Value;

        /// <summary>
        /// The type and direction are ignored here, so no parameter is ever marked as output or
        /// typed. ODP.NET's OracleParameter keeps both, and it fills Output parameters when the
        /// command runs.
        /// </summary>
        public OracleParameter(string parameterName, OracleDbType type, object obj, ParameterDirection direction)
        {
            Name = parameterName;
            Value = obj;
        }
    }

    public sealed class OracleParameterCollection
    {
        internal readonly List<OracleParameter> Items = new List<OracleParameter>();

        public OracleParameter Add(OracleParameter parameter)
        {
            Items.Add(parameter);
            return parameter;
        }

        public OracleParameter Add(string name, OracleDbType dbType, object val, ParameterDirection dir)
        {
            return Add(new OracleParameter(name, dbType, val, dir));
        }
    }

    public sealed class OracleCommand : IDisposable
    {
        static readonly Regex ListAgg = new Regex(@"listagg\s*\(\s*(.+?)\s*,\s*('[^']*')\s*\)\s*within\s+group\s*\(\s*order\s+by\s+([^)]+)\)", RegexOptions.IgnoreCase);
        static readonly Regex SetList = new Regex(@"\bset\s*\(([^()]*)\)\s*=\s*\(\s*select\s", RegexOptions.IgnoreCase);
        static readonly Regex From = new Regex(@"\Gfrom\b", RegexOptions.IgnoreCase);

        public OracleCommand()
        {
        }

        public OracleCommand(string cmdText, OracleConnection conn)
        {
            CommandText = cmdText;
            Connection = conn;
        }

        public OracleConnection Connection { get; set; }
        public OracleTransaction Transaction { get; set; }
        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();
        public int ArrayBindCount { get; set; }
        public bool BindByName { get; set; }

        public int ExecuteNonQuery()
        {
            int rows = 0;
            for (int item = 0; item < Math.Max(1, ArrayBindCount); item++)
            {
                rows += Run(item, command => command.ExecuteNonQuery());
            }
            return rows;
        }

        public void Dispose()
        {
        }

        /// <summary>Runs the statement on MariaDB with the values of one array item, bound before the rewrites that may
        /// repeat a placeholder; database errors become OracleException.</summary>
        internal T Run<T>(int item, Func<MySqlCommand, T> run)
        {
            string sql = CommandText;
            if (CommandType == CommandType.StoredProcedure)
            {
                sql = "call " + sql + "(" + string.Join(",", Parameters.Items.ConvertAll(p => ":" + p.Name)) + ")";
            }
            MySqlCommand command = new MySqlCommand { Connection = Connection.Connection, Transaction = Transaction?.Transaction };
            StringBuilder text = new StringBuilder();
            char quote = '\0';
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (quote != '\0' || c == '\'' || c == '"' || c == '`')
                {
                    quote = quote == '\0' ? c : quote == c ? '\0' : quote;
                }
                else if (c == ':' && i + 1 < sql.Length && (char.IsLetterOrDigit(sql[i + 1]) || sql[i + 1] == '_'))
                {
                    int end = i + 1;
                    while (end < sql.Length && (char.IsLetterOrDigit(sql[end]) || sql[end] == '_' || sql[end] == '$' || sql[end] == '#'))
                    {
                        end++;
                    }
                    string name = sql.Substring(i + 1, end - i - 1);
                    int position = command.Parameters.Count;
                    OracleParameter parameter = BindByName
                        ? Parameters.Items.Find(p => string.Equals(p.Name.TrimStart(':'), name, StringComparison.OrdinalIgnoreCase))
                        : position < Parameters.Items.Count ? Parameters.Items[position] : null;
                    if (parameter == null)
                    {
                        throw new OracleException("ORA-01008: not all variables bound", null);
                    }
                    object value = parameter.Value;
                    if (ArrayBindCount > 0 && value is Array && !(value is byte[]))
                    {
                        value = ((Array)value).GetValue(item);
                    }
                    command.Parameters.AddWithValue("@p" + position, value ?? DBNull.Value);
                    text.Append("@p" + position);
                    i = end - 1;
                    continue;
                }
                text.Append(c);
            }
            command.CommandText = SplitSetList(ListAgg.Replace(text.ToString(), "group_concat($1 order by $3 separator $2)"));
            try
            {
                return run(command);
            }
            catch (MySqlException e)
            {
                throw new OracleException(e.Message, e);
            }
        }

        /// <summary>update t set (a, b) = (select x, y from ...) becomes update t set a = (select x from ...), b = (select y from ...)</summary>
        static string SplitSetList(string sql)
        {
            Match head = SetList.Match(sql);
            if (!head.Success)
            {
                return sql;
            }
            List<string> selected = new List<string>();
            int start = head.Index + head.Length, from = -1, depth = 0, i = start;
            for (; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    i = sql.IndexOf('\'', i + 1);
                }
                else if (c == '(')
                {
                    depth++;
                }
                else if (c == ')' && depth-- == 0)
                {
                    break;
                }
                else if (depth == 0 && from < 0 && (c == ',' || char.IsWhiteSpace(sql[i - 1]) && From.IsMatch(sql, i)))
                {
                    selected.Add(sql.Substring(start, i - start));
                    start = i + 1;
                    from = c == ',' ? -1 : i;
                }
            }
            string tail = " " + sql.Substring(from, i - from);
            string[] columns = head.Groups[1].Value.Split(',');
            StringBuilder set = new StringBuilder("set ");
            for (int k = 0; k < columns.Length; k++)
            {
                set.Append((k > 0 ? ", " : "") + columns[k].Trim() + " = (select " + selected[k] + tail + ")");
            }
            return sql.Substring(0, head.Index) + set + sql.Substring(i + 1);
        }
    }

    public sealed class OracleDataAdapter : IDisposable
    {
        public OracleDataAdapter()
        {
        }

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public OracleCommand SelectCommand { get; set; }
        public OracleCommand UpdateCommand { get; set; }

        /// <summary>Fills the table as ADO.NET's adapters do (a repeated column name gets 1, 2, ...); a statement with no result set just runs.</summary>
        public int Fill(DataTable dataTable)
        {
            return SelectCommand.Run(0, command => new MySqlDataAdapter(command).Fill(dataTable));
        }

        /// <summary>Writes the changed rows: the array-bound UpdateCommand, run once, writes every row of the table.</summary>
        public int Update(DataTable dataTable)
        {
            // Rows that were added or deleted are never written, but AcceptChanges still accepts
            // them. ADO.NET's adapters write such rows with an InsertCommand or DeleteCommand, and
            // they throw when that command is missing.
            int rows = dataTable.GetChanges(DataRowState.Modified) == null ? 0 : UpdateCommand.ExecuteNonQuery();
            dataTable.AcceptChanges();
            return rows;
        }

        public void Dispose()
        {
        }
    }
}
