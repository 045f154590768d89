/*
 * Checks the outgoing quality check. CheckNextStepIfQC numbers a make's check batch, tags its
 * serials and opens the batch. GetOQCBatch finds a batch by check number, serial, the serial's
 * ms_psn or box, then checks it against the screen that its step argument names. The static
 * constructor writes fixed products, one check project with two items, and six batches in
 * different states. These include Q-NEW (entering), Q-PLAN (with a project) and Q-DONE (OK, with
 * two item rows). The first two tests build their own lines through Db.Line.
 */
using System.Data;
using System.Linq;
using MES接口;
using Xunit;

namespace MES接口.Tests
{
    public class OqcTests
    {
        static OqcTests()
        {
            // QP1 has its own project (81) with items 91 and 92. QP2 reaches method QM2 through
            // its kind QK2, and QP3 names QM3 directly. Q-P1, Q-P2 and Q-P3 have no project code.
            Db.Run("insert into product (pr_id, pr_code, pr_kind, pr_qualmethod) values (71, 'QP1', 'QK1', null)",
                "insert into product (pr_id, pr_code, pr_kind, pr_qualmethod) values (72, 'QP2', 'QK2', null)",
                "insert into product (pr_id, pr_code, pr_kind, pr_qualmethod) values (73, 'QP3', null, 'QM3')",
                "insert into productkind values ('QK2', 'QM2')",
                "insert into qua_project values (81, 'QP1')",
                "insert into qua_projectdetail values (81, 91)",
                "insert into qua_projectdetail values (81, 92)",
                "insert into qua_checkitem values (91, '外观')",
                "insert into qua_checkitem values (92, '功能')",
                "insert into oqcbatch (ob_id, ob_checkno, ob_source, ob_status, ob_makecode, ob_prodcode, ob_projectcode) values (1, 'Q-NEW', '新增', 'ENTERING', 'QM', 'QP1', null)",
                "insert into oqcbatch (ob_id, ob_checkno, ob_source, ob_status, ob_makecode, ob_prodcode, ob_projectcode) values (2, 'Q-PLAN', '工序', 'UNCHECK', 'QM', 'QP1', 'PJ1')",
                "insert into oqcbatch (ob_id, ob_checkno, ob_source, ob_status, ob_makecode, ob_prodcode, ob_projectcode) values (3, 'Q-P1', '工序', 'UNCHECK', 'QM', 'QP1', null)",
                "insert into oqcbatch (ob_id, ob_checkno, ob_source, ob_status, ob_makecode, ob_prodcode, ob_projectcode) values (4, 'Q-P2', '工序', 'UNCHECK', 'QM', 'QP2', null)",
                "insert into oqcbatch (ob_id, ob_checkno, ob_source, ob_status, ob_makecode, ob_prodcode, ob_projectcode) values (5, 'Q-P3', '工序', 'UNCHECK', 'QM', 'QP3', null)",
                "insert into oqcbatch (ob_id, ob_checkno, ob_source, ob_status, ob_makecode, ob_prodcode, ob_projectcode) values (6, 'Q-DONE', '工序', 'OK', 'QM', 'QP1', 'PJ1')",
                "insert into oqcbatchdetail (obd_id, obd_obid, obd_checkno, obd_sncode, obd_outboxcode, obd_makecode) values (1, 1, 'Q-NEW', 'Q-SN1', 'Q-BOX1', 'QM')",
                "insert into oqcbatchdetail (obd_id, obd_obid, obd_checkno, obd_sncode, obd_outboxcode, obd_makecode) values (2, 1, 'Q-NEW', 'Q-SN3', 'Q-BOX1', 'QM')",
                "insert into oqcbatchdetail (obd_id, obd_obid, obd_checkno, obd_sncode, obd_outboxcode, obd_makecode) values (3, 1, 'Q-NEW', 'Q-SN4', 'Q-BOX3', 'QM')",
                "insert into makeserial (ms_sncode, ms_psn, ms_makecode, ms_checkno, ms_outboxcode) values ('Q-SN1', 'Q-PSN1', 'QM', 'Q-NEW', 'Q-BOX1')",
                "insert into makeserial (ms_sncode, ms_makecode, ms_outboxcode) values ('Q-SN2', 'QM', 'Q-BOX2')",
                "insert into oqcitems (oi_id, oi_checkno, oi_checkqty, oi_ngqty) values (1, 'Q-DONE', 10, 2)",
                "insert into oqcitems (oi_id, oi_checkno, oi_checkqty, oi_ngqty) values (2, 'Q-DONE', 10, 1)");
        }

        static DataTable[] Get(string sn, string box, string checkNo, string step, string message)
        {
            string error;
            // The error text is empty on success. The tests expect null tables when the lookup
            // finds no batch.
            DataTable[] result = LogicHandler.GetOQCBatch(sn, box, checkNo, step, out error);
            Assert.Equal(message, error);
            return result;
        }

        [Fact]
        public void CheckNextStepIfQC_numbers_tags_and_counts_the_make_until_its_batch_is_full()
        {
            int craft = Db.Line("QC");
            Db.Serial("QC", "QC-1", "B");
            // Marks step B as an OQC step and resets the Make!CheckQC counter to 500, so the
            // expected numbers don't depend on earlier runs.
            Db.Run("update craftdetail set cd_ifoqc=-1 where cd_crid=" + craft + " and cd_stepcode='QCB'",
                "delete from maxnumbers where mn_tablename='Make!CheckQC'", "insert into maxnumbers values ('Make!CheckQC', 500)");
            string error;
            Assert.True(LogicHandler.CheckNextStepIfQC("QCM", "QCB", "QCCR", "QCE", out error));
            // After the first call, the make holds check number 500 with a count of 0.
            Assert.Equal("500|0", Db.Value("select ma_checkno||'|'||ma_nowcheckqty from make where ma_code='QCM'"));
            Assert.True(LogicHandler.CheckNextStepIfQC("QCM", "QCB", "QCCR", "QCE", out error));
            // After the second call, the waiting serial QC-1 carries check number 500.
            Assert.Equal("500", Db.Value("select ms_checkno from makeserial where ms_sncode='QC-1'"));
            Assert.True(LogicHandler.CheckNextStepIfQC("QCM", "QCB", "QCCR", "QCE", out error));
            // After the third call, the make's count reads 2, which matches the pr_qcbatchqty of 2
            // that Db.Line gives the product.
            Assert.Equal("2", Db.Value("select ma_nowcheckqty from make where ma_code='QCM'"));
            Assert.True(LogicHandler.CheckNextStepIfQC("QCM", "QCB", "QCCR", "QCE", out error));
            // After the fourth call, batch 500 exists with quantity 2, status UNCHECK and the
            // employee QCE as checker. QC-1 is its only detail row, and the make has moved on to
            // number 501 with its count back at 0.
            Assert.Equal("500|2|UNCHECK|QCE", Db.Value("select ob_checkno||'|'||ob_batchqty||'|'||ob_status||'|'||ob_checkman from oqcbatch where ob_checkno='500'"));
            Assert.Equal("QC-1", Db.Value("select wm_concat(obd_sncode) from oqcbatchdetail where obd_checkno='500'"));
            Assert.Equal("501|0", Db.Value("select ma_checkno||'|'||ma_nowcheckqty from make where ma_code='QCM'"));
            Db.Serial("QC", "QC-2", "B");
            Assert.True(LogicHandler.CheckNextStepIfQC("QCM", "QCB", "QCCR", "QCE", out error));
            // A serial that starts waiting after batch 500 is opened gets the next number, so QC-2
            // carries 501 while QC-1 keeps 500.
            Assert.Equal("QC-1:500,QC-2:501", Db.Value("select wm_concat(ms_sncode||':'||ms_checkno) from (select * from makeserial where ms_makecode='QCM' order by ms_sncode) t"));
        }

        [Fact]
        public void CheckNextStepIfQC_needs_an_oqc_step_and_a_make()
        {
            int craft = Db.Line("QN");
            Db.Run("update craftdetail set cd_ifoqc=-1 where cd_crid=" + craft + " and cd_stepcode='QNB'");
            string error;
            // Only QNB is marked as an OQC step, so passing QNA is refused.
            Assert.False(LogicHandler.CheckNextStepIfQC("QNM", "QNA", "QNCR", "QNE", out error));
            Assert.Equal("当前工序的下一工序不是QC检测", error);
            // With the marked step QNB, the check gets past the step and fails on the unknown
            // make.
            Assert.False(LogicHandler.CheckNextStepIfQC("QN-NONE", "QNB", "QNCR", "QNE", out error));
            Assert.Equal("制造单号不存在", error);
        }

        [Fact]
        public void GetOQCBatch_finds_the_batch_by_number_serial_or_box()
        {
            Assert.Equal("Q-NEW", Get("", "", "Q-NEW", "OQCSENDCHECK", "")[0].Rows[0]["ob_checkno"]);
            Assert.Equal("Q-NEW", Get("Q-SN1", "", "", "OQCSENDCHECK", "")[0].Rows[0]["ob_checkno"]);
            // Q-PSN1 is not an ms_sncode but the ms_psn of Q-SN1, and it is expected to find that
            // serial's batch too.
            Assert.Equal("Q-NEW", Get("Q-PSN1", "", "", "OQCSENDCHECK", "")[0].Rows[0]["ob_checkno"]);
            Assert.Equal("Q-NEW", Get("", "Q-BOX1", "", "OQCSENDCHECK", "")[0].Rows[0]["ob_checkno"]);
            Assert.Null(Get("Q-SN9", "", "", "OQCSENDCHECK", "序列号不存在"));
            // Q-SN2 exists but has no check number, which gives a different text from an unknown
            // serial.
            Assert.Null(Get("Q-SN2", "", "", "OQCSENDCHECK", "该序列号没有送检批次号"));
            Assert.Null(Get("", "Q-BOX9", "", "OQCSENDCHECK", "该箱号不存在"));
            Assert.Null(Get("", "Q-BOX2", "", "OQCSENDCHECK", "该箱号没有送检批次号"));
            // With serial, box and check number all empty, the lookup fails.
            Assert.Null(Get("", "", "", "OQCSENDCHECK", "送检批次不存在"));
        }

        [Fact]
        public void GetBatch_OQCSENDCHECK_answers_an_entering_batch_with_its_boxes()
        {
            DataTable[] batch = Get("", "", "Q-NEW", "OQCSENDCHECK", "");
            // Q-NEW's three detail rows are counted per box: two on Q-BOX1 and one on Q-BOX3. The
            // second table holds all three detail rows.
            Assert.Equal("Q-BOX1:2,Q-BOX3:1", string.Join(",", batch[0].Select("", "obd_outboxcode").Select(r => r["obd_outboxcode"] + ":" + r["cn"])));
            Assert.Equal(3, batch[1].Rows.Count);
            // Q-PLAN has the source 工序 and status UNCHECK, and this screen refuses it.
            Get("", "", "Q-PLAN", "OQCSENDCHECK", "自动生成的抽检批次号不允许在该页面操作,或者该抽检批次号不是在录入状态");
            Get("", "", "Q-NONE", "OQCSENDCHECK", "该送检批次不存在");
        }

        [Fact]
        public void GetBatch_OQCPLANMAINTAIN_answers_the_check_items_of_the_products_project()
        {
            // The items of QP1's project, in ci_id order, are 外观 and then 功能.
            Assert.Equal("外观,功能", string.Join(",", Get("", "", "Q-PLAN", "OQCPLANMAINTAIN", "")[1].Select("", "ci_id").Select(r => r["ci_kind"])));
            // Q-P1 has no project code, so the call answers the maintain-a-plan text but still
            // returns QP1's two items.
            Assert.Equal(2, Get("", "", "Q-P1", "OQCPLANMAINTAIN", "物料号：QP1，请先维护检验方案")[1].Rows.Count);
            // QP2 (through its kind) and QP3 (through its own method) are both expected to give a
            // four-column item table.
            Assert.Equal(4, Get("", "", "Q-P2", "OQCPLANMAINTAIN", "")[1].Columns.Count);
            Assert.Equal(4, Get("", "", "Q-P3", "OQCPLANMAINTAIN", "")[1].Columns.Count);
            // Q-DONE has status OK, and only batches awaiting inspection may be maintained here.
            Get("", "", "Q-DONE", "OQCPLANMAINTAIN", "只有待检验的批次才允许维护抽样计划");
            Get("", "", "Q-NONE", "OQCPLANMAINTAIN", "该抽检批次不存在");
        }

        [Fact]
        public void GetBatch_OQCDATACOLLECTION_needs_a_planned_batch_to_check()
        {
            DataTable batch = Get("", "", "Q-PLAN", "OQCDATACOLLECTION", "")[0];
            // ob_makecode appears twice in the result, and the second copy is named ob_makecode1,
            // as the stub's Fill numbers repeated column names.
            Assert.Equal("QM|QM", batch.Rows[0]["ob_makecode"] + "|" + batch.Rows[0]["ob_makecode1"]);
            // Q-P1 is UNCHECK but has no project, and Q-DONE is OK, so both are refused with the
            // same text.
            Get("", "", "Q-P1", "OQCDATACOLLECTION", "状态为未检验或者送检中并且有抽样计划的才能操作");
            Get("", "", "Q-DONE", "OQCDATACOLLECTION", "状态为未检验或者送检中并且有抽样计划的才能操作");
        }

        [Fact]
        public void GetBatch_OQCRESULTDETERMINE_writes_the_ok_and_ng_quantities()
        {
            DataTable batch = Get("", "", "Q-DONE", "OQCRESULTDETERMINE", "")[0];
            // Q-DONE's two item rows check 10 each with 2 and 1 bad. The batch is expected to show
            // an ok quantity of 8 and an ng quantity of 2.
            Assert.Equal("8|2", batch.Rows[0]["ob_okqty"] + "|" + batch.Rows[0]["ob_ngqty"]);
            Get("", "", "Q-NONE", "OQCRESULTDETERMINE", "该抽检批次不存在");
        }
    }
}
