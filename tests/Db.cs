using System.Data;
using MES接口;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MES接口.Tests
{
    /// <summary>The tests' rows, written and read through a DataHelper on the database that stubs/startdb.sh loads.</summary>
    static class Db
    {
        public static readonly DataHelper dh = new DataHelper();
        static int next = 100;

        static Db()
        {
            new LogicHandler(); // once, as a station program does
        }

        public static void Run(params string[] sql)
        {
            dh.ExecuteSQLTran(sql);
        }

        public static DataTable Rows(string sql)
        {
            return (DataTable)dh.ExecuteSql(sql, "select");
        }

        public static string Value(string sql)
        {
            DataTable dt = Rows(sql);
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0].ToString();
        }

        /// <summary>
        /// A line named p: employee pE (password pw) whose group holds the audited sources pS1..pS3 at the steps pA, pB, pC
        /// of line pL; product pP; craft pCR of those three steps; make pM, released, with its craft details (make-craft code pM).
        /// </summary>
        public static int Line(string p)
        {
            int id = next++;
            Run("insert into employee values ('" + p + "E', 'pw')",
                "insert into cs$empgroup values ('" + p + "E', '" + p + "G')",
                "insert into product (pr_id, pr_code, pr_qcbatchqty) values (" + id + ", '" + p + "P', 2)",
                "insert into craft values (" + id + ", '" + p + "CR')",
                "insert into make (ma_id, ma_code, ma_prodcode, ma_craftcode, ma_craftname, ma_statuscode, ma_wccode, ma_linecode, ma_kind) values ("
                    + id + ", '" + p + "M', '" + p + "P', '" + p + "CR', '工艺', 'STARTED', 'WC', '" + p + "L', 'K')");
            string[] steps = { "A", "B", "C" };
            for (int i = 0; i < 3; i++)
            {
                string step = p + steps[i], source = p + "S" + (i + 1), nextStep = i < 2 ? "'" + p + steps[i + 1] + "'" : "null";
                Run("insert into cs$userresource values ('" + p + "G', '" + source + "')",
                    "insert into source values ('" + source + "', 'AUDITED', '" + step + "', '工序" + steps[i] + "', '" + p + "L')",
                    "insert into craftdetail (cd_crid, cd_stepcode) values (" + id + ", '" + step + "')",
                    "insert into makecraftdetail (mcd_macode, mcd_mccode, mcd_detno, mcd_stepcode, mcd_stepname, mcd_nextstepcode) values ('"
                        + p + "M', '" + p + "M', " + (i + 1) + ", '" + step + "', '工序" + steps[i] + "', " + nextStep + ")");
            }
            return id;
        }

        /// <summary>Serial sn of make pM, waiting for step p + step.</summary>
        public static void Serial(string p, string sn, string step)
        {
            Run("insert into makeserial (ms_id, ms_code, ms_sncode, ms_makecode, ms_prodcode, ms_indate, ms_nextstepcode, ms_status) values (makeserial_seq.nextval, '"
                + sn + "', '" + sn + "', '" + p + "M', '" + p + "P', sysdate, '" + p + step + "', 0)");
        }
    }
}
