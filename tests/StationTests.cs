/*
 * Runs LogicHandler's static station checks and updates against the database: login and source
 * checks, the first registration of a serial, the step check, moving a serial through its steps,
 * stock and SMT reductions, and message log writes. Each test inserts its own rows, mostly named
 * with a short prefix such as "UM", and then reads the results back with SQL. Several tests chain
 * calls whose order matters. For example, CheckIfFirstMakeSerial must run before
 * UpdateMakeMessage, because each later call reads the serial row that the earlier call wrote.
 */
using System;
using System.Data;
using MES接口;
using Xunit;

namespace MES接口.Tests
{
    public class StationTests
    {
        [Fact]
        public void CheckUserLogin_takes_the_right_password_only()
        {
            Db.Line("LG");
            string error;
            // On success the error comes back as the empty string, not null; a wrong password
            // gives false with the message checked below.
            Assert.True(LogicHandler.CheckUserLogin("LGE", "pw", out error));
            Assert.Equal("", error);
            Assert.False(LogicHandler.CheckUserLogin("LGE", "wrong", out error));
            Assert.Equal("用户名密码不正确!", error);
        }

        [Fact]
        public void CheckUserLoginAndSource_takes_an_audited_source_of_the_users_group()
        {
            Db.Line("LS");
            Db.Line("LT");
            // LSX is linked to LSG's resources but left ENTERING, and every LTS source is reset to
            // ENTERING, so the rejections below depend on a source's status and not only on its
            // link to the group.
            Db.Run("insert into source (sc_code, sc_statuscode) values ('LSX', 'ENTERING')",
                "insert into cs$userresource values ('LSG', 'LSX')",
                "update source set sc_statuscode='ENTERING' where sc_code like 'LTS%'");
            string error;
            // LSS2 passes for LSE with the right password; each failure after this changes one
            // thing: the password, then the source, then the user.
            Assert.True(LogicHandler.CheckUserLoginAndSource("LSE", "pw", "LSS2", out error));
            Assert.False(LogicHandler.CheckUserLoginAndSource("LSE", "wrong", "LSS2", out error));
            Assert.Equal("用户名密码错误!", error);
            Assert.False(LogicHandler.CheckUserLoginAndSource("LSE", "pw", "LTS1", out error));
            Assert.Equal("岗位资源编号错误或者未审核！", error);
            Assert.False(LogicHandler.CheckUserLoginAndSource("LSE", "pw", "LSX", out error));
            Assert.Equal("岗位资源编号错误或者未审核！", error);
            // The same source LTS1 gives a different message for LTE than for LSE, so the message
            // depends on the user as well as on the source.
            Assert.False(LogicHandler.CheckUserLoginAndSource("LTE", "pw", "LTS1", out error));
            Assert.Equal("岗位资源不存在!", error);
        }

        [Fact]
        public void CheckIfFirstMakeSerial_registers_a_serial_once_at_the_first_step()
        {
            Db.Line("FS");
            Assert.True(LogicHandler.CheckIfFirstMakeSerial("FS-1", "FSM", "FSS1"));
            // A second call from the same station still answers true but adds no row: the count
            // stays 1 and the next step stays FSA.
            Assert.True(LogicHandler.CheckIfFirstMakeSerial("FS-1", "FSM", "FSS1"));
            Assert.Equal("1", Db.Value("select count(1) from makeserial where ms_sncode='FS-1'"));
            Assert.Equal("FSA", Db.Value("select ms_nextstepcode from makeserial where ms_sncode='FS-1'"));
            // From FSS2 the call answers false and writes no row for FS-2.
            Assert.False(LogicHandler.CheckIfFirstMakeSerial("FS-2", "FSM", "FSS2"));
            Assert.Equal("0", Db.Value("select count(1) from makeserial where ms_sncode='FS-2'"));
        }

        [Fact]
        public void CheckCurrentStep_compares_the_serials_step_with_the_stations()
        {
            Db.Line("CC");
            // A second CC-1 row under make CCX, with next step CCC, is added first; the true
            // result for CCM below expects the check to use the row of the make that is passed in.
            Db.Run("insert into makeserial (ms_sncode, ms_makecode, ms_nextstepcode) values ('CC-1', 'CCX', 'CCC')");
            Db.Serial("CC", "CC-1", "B");
            new LogicHandler(); // a second station screen
            string error;
            Assert.True(LogicHandler.CheckCurrentStep("CC-1", "CCM", "CCS2", "Make!PackageCollection", out error));
            Assert.False(LogicHandler.CheckCurrentStep("", "CCM", "CCS2", "Make!PackageCollection", out error));
            Assert.Equal("序列号不能为空值", error);
            Assert.False(LogicHandler.CheckCurrentStep("CC-1", "CCM", "CCS1", "Make!PackageCollection", out error));
            // The message names the serial's step by its code (CCB) but the station's step by its
            // name, so the expected text mixes both forms.
            Assert.Equal("序列号CC-1的当前工序是CCB，当前岗位的工序是工序A", error);
            Assert.False(LogicHandler.CheckCurrentStep("CC-9", "CCM", "CCS1", "Make!PackageCollection", out error));
            Assert.Equal("序列号CC-9无可继续执行工序(已完工或者序列号不存在)", error);
        }

        [Fact]
        public void CheckCurrentStep_with_a_caller_field_needs_it_set_at_the_step()
        {
            // craft is used as cd_crid below to set a flag on step CFB of this line's craft.
            int craft = Db.Line("CF");
            Db.Serial("CF", "CF-1", "B");
            string error;
            // Each caller field looks for its own step flag, so TestCollection and ColorBoxWeigh
            // fail on the same step with different messages.
            Assert.False(LogicHandler.CheckCurrentStep("CF-1", "CFM", "CFS2", "Make!TestCollection", out error));
            Assert.Equal("当前工序不是测试采集工序", error);
            Assert.False(LogicHandler.CheckCurrentStep("CF-1", "CFM", "CFS2", "Make!ColorBoxWeigh", out error));
            Assert.Equal("当前工序不是上料采集工序", error);
            // With the make FINISHED and the test flag still unset, the status message comes back
            // in place of the step message.
            Db.Run("update make set ma_statuscode='FINISHED' where ma_code='CFM'");
            Assert.False(LogicHandler.CheckCurrentStep("CF-1", "CFM", "CFS2", "Make!TestCollection", out error));
            Assert.Equal("工单的状态必须是已下放", error);
            Db.Run("update craftdetail set cd_iftest=-1 where cd_crid=" + craft + " and cd_stepcode='CFB'");
            // Once cd_iftest is -1 on CFB the check passes, even though the make is still
            // FINISHED.
            Assert.True(LogicHandler.CheckCurrentStep("CF-1", "CFM", "CFS2", "Make!TestCollection", out error));
        }

        [Fact]
        public void UpdateMakeMessage_passes_the_serial_through_each_step_to_the_end()
        {
            Db.Line("UM");
            // The serial is registered first so that UpdateMakeMessage has a row to advance.
            Assert.True(LogicHandler.CheckIfFirstMakeSerial("UM-1", "UMM", "UMS1"));
            string error;
            Assert.True(LogicHandler.UpdateMakeMessage("UM-1", "UMM", "UMS1", "UME", "", out error));
            // After the first station the expected values are next step UMB, status 1, current
            // step UMA and past steps ",UMA" with a leading comma; each later step is appended in
            // the same way.
            Assert.Equal("UMB|1|UMA|,UMA", Db.Value("select ms_nextstepcode||'|'||ms_status||'|'||ms_stepcode||'|'||ms_paststep from makeserial where ms_sncode='UM-1'"));
            // Step UMA counts one unit in, one out and one OK.
            Assert.Equal("1|1|1", Db.Value("select mcd_inqty||'|'||mcd_outqty||'|'||mcd_okqty from makecraftdetail where mcd_macode='UMM' and mcd_stepcode='UMA'"));
            Assert.Equal("UMA|测试合格|UME", Db.Value("select wm_concat(mp_stepcode||'|'||mp_result||'|'||mp_inman) from makeprocess where mp_sncode='UM-1'"));
            Assert.True(LogicHandler.UpdateMakeMessage("UM-1", "UMM", "UMS2", "UME", "", out error));
            // Passing the middle step leaves ma_madeqty at 0; only the last step, UMS3, raises it
            // to 1 and sets the status to 2.
            Assert.Equal("0", Db.Value("select ma_madeqty from make where ma_code='UMM'"));
            Assert.True(LogicHandler.UpdateMakeMessage("UM-1", "UMM", "UMS3", "UME", "", out error));
            Assert.Equal("2|,UMA,UMB,UMC", Db.Value("select ms_status||'|'||ms_paststep from makeserial where ms_sncode='UM-1'"));
            Assert.Equal("1", Db.Value("select ma_madeqty from make where ma_code='UMM'"));
            // One makeprocess row is written for each step passed, so three in all.
            Assert.Equal("3", Db.Value("select count(1) from makeprocess where mp_sncode='UM-1'"));
        }

        /// <summary>Line p whose step pA takes input, serial p-1 at it, the config BatchNumber and stock rows "id, baseqty, remain" at pA.</summary>
        static void InputStep(string p, string batchNumber, params string[] stock)
        {
            int craft = Db.Line(p);
            Db.Serial(p, p + "-1", "A");
            // The old BatchNumber row is deleted first so that the value passed in is the only one
            // present; cd_ifinput -1 then flags step pA of this line's craft.
            Db.Run("delete from configs where code='BatchNumber'", "insert into configs values ('BatchNumber', 'MESSetting', '" + batchNumber + "')",
                "update craftdetail set cd_ifinput=-1 where cd_crid=" + craft + " and cd_stepcode='" + p + "A'");
            foreach (string row in stock)
            {
                // Each row string supplies mss_id, mss_baseqty and mss_remain, mss_useqty starts
                // at 0, and the codes follow from p: "UC" gives make UCM, step UCA and line UCL.
                Db.Run("insert into makesourcestock (mss_id, mss_baseqty, mss_remain, mss_useqty, mss_makecode, mss_stepcode, mss_linecode, mss_prodcode) values ("
                    + row + ", 0, '" + p + "M', '" + p + "A', '" + p + "L', 'R1')");
            }
        }

        [Fact]
        public void UpdateMakeMessage_at_an_input_step_checks_the_stations_stock_when_BatchNumber_is_set()
        {
            InputStep("UB", "1", "1, 2, 1");
            string error;
            // Row 1 needs 2 but has only 1 remaining, so the step is refused and the serial stays
            // at UBA.
            Assert.False(LogicHandler.UpdateMakeMessage("UB-1", "UBM", "UBS1", "UBE", "", out error));
            Assert.Equal("批次物料：UB-1，岗位备料不足", error);
            Assert.Equal("UBA", Db.Value("select ms_nextstepcode from makeserial where ms_sncode='UB-1'"));
            Db.Run("update makesourcestock set mss_remain=3 where mss_makecode='UBM'");
            // With 3 remaining the serial passes to UBB, and the remain stays 3: with BatchNumber
            // 1 the stock is checked but not used up.
            Assert.True(LogicHandler.UpdateMakeMessage("UB-1", "UBM", "UBS1", "UBE", "", out error));
            Assert.Equal("UBB", Db.Value("select ms_nextstepcode from makeserial where ms_sncode='UB-1'"));
            Assert.Equal("3", Db.Value("select mss_remain from makesourcestock where mss_makecode='UBM'"));
        }

        [Fact]
        public void UpdateMakeMessage_at_an_input_step_consumes_the_stock_in_order_when_BatchNumber_is_0()
        {
            InputStep("UC", "0", "11, 3, 2", "12, 3, 5", "13, 3, 5");
            string error;
            Assert.True(LogicHandler.UpdateMakeMessage("UC-1", "UCM", "UCS1", "UCE", "", out error));
            // Each row has a base of 3. Row 11 gives up its 2 (remain 2 becomes 0, useqty 0
            // becomes 2), row 12 gives the last 1 (5 becomes 4), and row 13 keeps its 5.
            Assert.Equal("0/2,4/0,5/0", Db.Value("select wm_concat(mss_remain||'/'||mss_useqty) from (select * from makesourcestock where mss_makecode='UCM' order by mss_id) t"));
        }

        [Fact]
        public void InsertMakeProcess_writes_one_row_for_the_serials_step()
        {
            Db.Line("IP");
            Db.Serial("IP", "IP-1", "C");
            // The current step is set to IPB after the serial is placed at C, and the expected row
            // carries IPB with its step name, the result and man passed in, and line IPL.
            Db.Run("update makeserial set ms_stepcode='IPB' where ms_sncode='IP-1'");
            LogicHandler.InsertMakeProcess("IP-1", "IPM", "返工", "IPE");
            Assert.Equal("IPB|工序B|返工|IPE|IPL", Db.Value("select wm_concat(mp_stepcode||'|'||mp_stepname||'|'||mp_result||'|'||mp_inman||'|'||mp_linecode) from makeprocess where mp_sncode='IP-1'"));
        }

        [Fact]
        public void SetCollectionFinish_reduces_the_smt_locations_at_a_reduce_step()
        {
            int craft = Db.Line("CR");
            Db.Serial("CR", "CR-1", "A");
            // Three SMT rows share location L1 and table T1, each with a base of 3: row 21 holds
            // 2, and rows 22 and 23 hold 10 each.
            Db.Run("update craftdetail set cd_ifreduce=-1 where cd_crid=" + craft + " and cd_stepcode='CRA'",
                "insert into makesmtlocation (msl_id, msl_makecode, msl_linecode, msl_location, msl_table, msl_baseqty, msl_remainqty, msl_status) values (21, 'CRM', 'CRL', 'L1', 'T1', 3, 2, 0)",
                "insert into makesmtlocation (msl_id, msl_makecode, msl_linecode, msl_location, msl_table, msl_baseqty, msl_remainqty, msl_status) values (22, 'CRM', 'CRL', 'L1', 'T1', 3, 10, 0)",
                "insert into makesmtlocation (msl_id, msl_makecode, msl_linecode, msl_location, msl_table, msl_baseqty, msl_remainqty, msl_status) values (23, 'CRM', 'CRL', 'L1', 'T1', 3, 10, 0)");
            string error;
            Assert.True(LogicHandler.SetCollectionFinish("CR-1", "CRM", "CRE", "CRS1", out error));
            DataTable rows = Db.Rows("select msl_remainqty, msl_status, msl_invalidtime, msl_efftime from makesmtlocation where msl_makecode='CRM' order by msl_id");
            // Row 21 drops from 2 to 0, gets status -1 and an invalid time.
            Assert.Equal("0|-1|True", rows.Rows[0][0] + "|" + rows.Rows[0][1] + "|" + (rows.Rows[0][2] is DateTime));
            // Row 22 drops by its full base, from 10 to 7, keeps status 0 and gets an effective
            // time; row 23 stays at 10.
            Assert.Equal("7|0|True", rows.Rows[1][0] + "|" + rows.Rows[1][1] + "|" + (rows.Rows[1][3] is DateTime));
            Assert.Equal("10", rows.Rows[2][0].ToString());
            // A reducesteprecord row ties the serial to product CRP, line CRL and source CRS1.
            Assert.Equal("CRP|CRL|CRS1", Db.Value("select rsd_maprodcode||'|'||rsd_linecode||'|'||rsd_sourcecode from reducesteprecord where rsd_sncode='CR-1'"));
        }

        [Fact]
        public void SetCollectionFinish_needs_a_step_at_the_source()
        {
            // NOSTEP is AUDITED but has no step, and the call fails with the message checked
            // below.
            Db.Run("insert into source (sc_code, sc_statuscode) values ('NOSTEP', 'AUDITED')");
            string error;
            Assert.False(LogicHandler.SetCollectionFinish("X-1", "XM", "XE", "NOSTEP", out error));
            Assert.Equal("当前岗位资源找不到对应工序，请先进行维护", error);
        }

        [Fact]
        public void UpDateNextStepCode_moves_the_serial_to_the_next_step()
        {
            Db.Line("NS");
            Db.Serial("NS", "NS-1", "B");
            Db.Run("update makeserial set ms_stepcode='NSA' where ms_sncode='NS-1'");
            // ms_stepcode starts at NSA and the call moves it to NSB, the serial's next step.
            LogicHandler.UpDateNextStepCode("NS-1", "NSM");
            Assert.Equal("NSB", Db.Value("select ms_stepcode from makeserial where ms_sncode='NS-1'"));
        }

        [Fact]
        public void GetMakeInfo_answers_the_latest_make_of_a_serial()
        {
            // GM-1 has two rows a day apart; the one with the later ms_indate, GM-NEW, is the
            // expected answer.
            Db.Run("insert into makeserial (ms_sncode, ms_makecode, ms_indate) values ('GM-1', 'GM-OLD', sysdate - 1)",
                "insert into makeserial (ms_sncode, ms_makecode, ms_indate) values ('GM-1', 'GM-NEW', sysdate)");
            string make, error;
            Assert.True(LogicHandler.GetMakeInfo("GM-1", out make, out error));
            Assert.Equal("GM-NEW", make);
            Assert.False(LogicHandler.GetMakeInfo("GM-9", out make, out error));
            Assert.Equal("当前序列号不存在生产记录", error);
        }

        [Fact]
        public void InsertMessageLog_writes_a_row()
        {
            // The search text is stored as given, quotes included, and must read back character
            // for character.
            LogicHandler.InsertMessageLog("ML", "内容", "OK", "select 1 from make where ma_code='M1'", "C1");
            Assert.Equal("内容|OK|select 1 from make where ma_code='M1'|C1", Db.Value("select ml_content||'|'||ml_result||'|'||ml_search||'|'||code from messagelog where ml_man='ML'"));
        }
    }
}
