/*
 * Runs LogicHandler's test-detail and bad-code writes, address and IMEI lookups, address writes,
 * and outer box code numbering against the database. The lookup tests set up serials in three
 * states: holding their own values, tied to a makeimeilist row, or holding neither. A serial with
 * neither is expected to claim a free makeimeilist row, which is then stamped with that serial so
 * it cannot be handed out again. Before inserting their own rows, the lookup tests delete every
 * unclaimed makeimeilist row, so only those rows can be picked.
 */
using MES接口;
using Xunit;

namespace MES接口.Tests
{
    public class TestAndAddressTests
    {
        [Fact]
        public void SetTestDetail_writes_the_fourteen_values()
        {
            string error;
            // All fourteen strings are stored as passed and in this order, including the limits
            // and the actual value given as text.
            Assert.True(LogicHandler.SetTestDetail("TD-1", "TDM", "C", "S1", "S2", "S3", "9", "1", "5", "V1", "V2", "V3", "OK", "TDS", out error));
            Assert.Equal("TD-1,TDM,C,S1,S2,S3,9,1,5,V1,V2,V3,OK,TDS", Db.Value("select std_sn||','||std_makecode||','||std_class||','||std_subclass1||','||std_subclass2||','"
                + "||std_subclass3||','||std_maxvalue||','||std_minvalue||','||std_actualvalue||','||std_value1||','||std_value2||','||std_value3||','||std_testresult||','||std_rescode from steptestdetail"));
        }

        [Fact]
        public void SetTestNGDetail_writes_the_bad_codes_and_passes_the_step()
        {
            Db.Line("NG");
            Db.Serial("NG", "NG-1", "B");
            // The stepproduct row for product NGP at step NGB supplies the son code NG-SON that
            // each bad row is expected to carry.
            Db.Run("insert into stepproduct (sp_id, sp_mothercode, sp_soncode, sp_stepcode) values (31, 'NGP', 'NG-SON', 'NGB')");
            // This step row maps NGB to NGA only for the call and is deleted right after it, so no
            // other test sees it.
            Db.Run("insert into step values ('NGB', 'NGA')");
            string error;
            // The codes and remarks are parallel arrays: E1 pairs with the first remark and E2
            // with the second.
            Assert.True(LogicHandler.SetTestNGDetail("NG-1", "NGM", "NGE", "NGS2", "", new[] { "E1", "E2" }, new[] { "短路", "开路" }, out error));
            Db.Run("delete from step where st_code='NGB'");
            Assert.Equal("E1|短路|NGB|NG-SON,E2|开路|NGB|NG-SON", Db.Value("select wm_concat(mb_badcode||'|'||mb_badremark||'|'||mb_stepcode||'|'||mb_soncode) from makebad where mb_sncode='NG-1'"));
            // NGB counts the serial in and out but not as OK.
            Assert.Equal("1|1|0", Db.Value("select mcd_inqty||'|'||mcd_outqty||'|'||mcd_okqty from makecraftdetail where mcd_macode='NGM' and mcd_stepcode='NGB'"));
            // The past steps gain ",NGB", the next step becomes NGA and the status becomes 3, and
            // the process row records NGB with the failure result.
            Assert.Equal(",NGB|NGA|3", Db.Value("select ms_paststep||'|'||ms_nextstepcode||'|'||ms_status from makeserial where ms_sncode='NG-1'"));
            Assert.Equal("NGB|检查未通过", Db.Value("select wm_concat(mp_stepcode||'|'||mp_result) from makeprocess where mp_sncode='NG-1'"));
        }

        [Fact]
        public void GetAddressRangeByMakeCode_answers_the_serials_own_its_waiting_or_a_free_address()
        {
            // Deleting the unclaimed rows leaves row 42 as the only free one.
            Db.Run("delete from makeimeilist where mil_sncode is null",
                "insert into makeserial (ms_sncode, ms_makecode, ms_mac, ms_bt) values ('AD-1', 'ADM', 'M1', 'B1')",
                "insert into makeserial (ms_sncode, ms_makecode) values ('AD-2', 'ADM')",
                "insert into makeserial (ms_sncode, ms_makecode) values ('AD-3', 'ADM')",
                "insert into makeimeilist (mil_id, mil_sncode, mil_makecode, mil_mac, mil_bt) values (41, 'AD-2', 'ADM', 'M2', 'B2')",
                "insert into makeimeilist (mil_id, mil_mac, mil_bt, mil_othcode1) values (42, 'M3', 'B3', 'O3')");
            string mac, bt, code1, code2, code3, error;
            // AD-1 holds its own mac and bt on makeserial, and those values come back.
            Assert.True(LogicHandler.GetAddressRangeByMakeCode("AD-1", "ADM", out mac, out bt, out code1, out code2, out code3, out error));
            Assert.Equal("M1B1", mac + bt);
            // AD-2 holds none of its own but already owns row 41, which supplies the answer.
            Assert.True(LogicHandler.GetAddressRangeByMakeCode("AD-2", "ADM", out mac, out bt, out code1, out code2, out code3, out error));
            Assert.Equal("M2B2", mac + bt);
            // AD-3 has neither, so it claims free row 42, whose mil_othcode1 comes back as code1;
            // the row is then stamped with AD-3, ADM and the used status.
            Assert.True(LogicHandler.GetAddressRangeByMakeCode("AD-3", "ADM", out mac, out bt, out code1, out code2, out code3, out error));
            Assert.Equal("M3B3O3", mac + bt + code1);
            Assert.Equal("AD-3|ADM|已使用", Db.Value("select mil_sncode||'|'||mil_makecode||'|'||mil_status from makeimeilist where mil_id=42"));
            // ADX is not AD-3's make, so this pairing is answered as a missing serial.
            Assert.False(LogicHandler.GetAddressRangeByMakeCode("AD-3", "ADX", out mac, out bt, out code1, out code2, out code3, out error));
            Assert.Equal("序列号不存在", error);
            Db.Run("insert into makeserial (ms_sncode, ms_makecode) values ('AD-4', 'ADM')");
            // Row 42 is now claimed and nothing is free, so AD-4 is refused.
            Assert.False(LogicHandler.GetAddressRangeByMakeCode("AD-4", "ADM", out mac, out bt, out code1, out code2, out code3, out error));
            Assert.Equal("当前序列号无可分配地址", error);
        }

        [Fact]
        public void GetIMEIOrNetCodeRange_answers_the_serials_own_its_waiting_or_a_free_address()
        {
            // Row 52 is free but its net code and IMEI (N9, I9) match no serial, while free row 53
            // matches IM-3's N3 and I3.
            Db.Run("delete from makeimeilist where mil_sncode is null",
                "insert into makeserial (ms_sncode, ms_makecode, ms_netcode, ms_imei1, ms_mac, ms_psn) values ('IM-1', 'IMM', 'N1', 'I1', 'M1', 'P1')",
                "insert into makeserial (ms_sncode, ms_makecode, ms_netcode, ms_imei1) values ('IM-2', 'IMM', 'N2', 'I2')",
                "insert into makeserial (ms_sncode, ms_makecode, ms_netcode, ms_imei1) values ('IM-3', 'IMM', 'N3', 'I3')",
                "insert into makeimeilist (mil_id, mil_sncode, mil_makecode, mil_netcode, mil_imei1, mil_mac) values (51, 'IM-2', 'IMM', 'N2', 'I2', 'M2')",
                "insert into makeimeilist (mil_id, mil_netcode, mil_imei1, mil_mac) values (52, 'N9', 'I9', 'M8')",
                "insert into makeimeilist (mil_id, mil_netcode, mil_imei1, mil_mac, mil_meid) values (53, 'N3', 'I3', 'M3', 'E3')");
            string i1, i2, i3, meid, net, psn, mac, bt, c1, c2, c3, error;
            // IM-1 holds its own mac and psn on makeserial.
            Assert.True(LogicHandler.GetIMEIOrNetCodeRange("IM-1", "IMM", "I1", "N1", out i1, out i2, out i3, out meid, out net, out psn, out mac, out bt, out c1, out c2, out c3, out error));
            Assert.Equal("M1P1", mac + psn);
            // IM-2 already owns row 51.
            Assert.True(LogicHandler.GetIMEIOrNetCodeRange("IM-2", "IMM", "I2", "N2", out i1, out i2, out i3, out meid, out net, out psn, out mac, out bt, out c1, out c2, out c3, out error));
            Assert.Equal("M2", mac);
            // IM-3 gets row 53 rather than row 52, along with 53's meid E3, so the free row is
            // chosen by the net code and IMEI passed in.
            Assert.True(LogicHandler.GetIMEIOrNetCodeRange("IM-3", "IMM", "I3", "N3", out i1, out i2, out i3, out meid, out net, out psn, out mac, out bt, out c1, out c2, out c3, out error));
            Assert.Equal("M3E3N3I3", mac + meid + net + i1);
            Assert.Equal("IM-3|IMM|已使用", Db.Value("select mil_sncode||'|'||mil_makecode||'|'||mil_status from makeimeilist where mil_id=53"));
            Db.Run("insert into makeserial (ms_sncode, ms_makecode, ms_netcode, ms_imei1) values ('IM-4', 'IMM', 'N4', 'I4')");
            // Row 52 is still free but matches neither N4 nor I4, so IM-4 is refused.
            Assert.False(LogicHandler.GetIMEIOrNetCodeRange("IM-4", "IMM", "I4", "N4", out i1, out i2, out i3, out meid, out net, out psn, out mac, out bt, out c1, out c2, out c3, out error));
            Assert.Equal("当前序列号无可分配地址", error);
            Assert.False(LogicHandler.GetIMEIOrNetCodeRange("IM-9", "IMM", "", "", out i1, out i2, out i3, out meid, out net, out psn, out mac, out bt, out c1, out c2, out c3, out error));
            Assert.Equal("序列号不存在", error);
        }

        [Fact]
        public void SetAddressInfo_and_SetIMEIInfo_write_what_GetSNAllInfo_reads()
        {
            Db.Run("insert into makeserial (ms_sncode, ms_makecode, ms_indate) values ('SA-1', 'SAM', sysdate)");
            string i1, i2, i3, meid, net, psn, mac, bt, c1, c2, c3, error;
            // sessions counts the server sessions of user mes; before is read ahead of the writes.
            string sessions = "select count(1) from information_schema.processlist where user='mes'", before = Db.Value(sessions);
            for (int i = 0; i < 3; i++)
            {
                Assert.True(LogicHandler.SetAddressInfo("SA-1", "AA:BB", "BT1", "X1", "X2", "X3", out error));
            }
            // After three writes the count may be at most one above before, so repeated calls must
            // not pile up sessions.
            Assert.InRange(int.Parse(Db.Value(sessions)), 0, int.Parse(before) + 1);
            Assert.True(LogicHandler.GetSNAllInfo("SA-1", out i1, out i2, out i3, out meid, out net, out psn, out mac, out bt, out c1, out c2, out c3, out error));
            // GetSNAllInfo reads back the five address values that SetAddressInfo wrote.
            Assert.Equal("AA:BB|BT1|X1|X2|X3", string.Join("|", mac, bt, c1, c2, c3));
            // SetIMEIInfo then overwrites mac, bt and the three codes as well, and all eleven
            // values read back in order.
            Assert.True(LogicHandler.SetIMEIInfo("SA-1", "SAM", "I1", "I2", "I3", "E1", "N1", "P1", "CC:DD", "BT2", "Y1", "Y2", "Y3", out error));
            Assert.True(LogicHandler.GetSNAllInfo("SA-1", out i1, out i2, out i3, out meid, out net, out psn, out mac, out bt, out c1, out c2, out c3, out error));
            Assert.Equal("I1|I2|I3|E1|N1|P1|CC:DD|BT2|Y1|Y2|Y3", string.Join("|", i1, i2, i3, meid, net, psn, mac, bt, c1, c2, c3));
            Assert.False(LogicHandler.GetSNAllInfo("SA-9", out i1, out i2, out i3, out meid, out net, out psn, out mac, out bt, out c1, out c2, out c3, out error));
            Assert.Equal("当前序列号不存在", error);
        }

        [Fact]
        public void GetOutBoxCode_pads_the_product_and_the_next_number()
        {
            // barcodeset has one row whose values 4 and 5 match the pad widths seen below and
            // whose 37 is the next number; product 61 has pr_tracekind 1.
            Db.Run("delete from barcodeset", "insert into barcodeset values (1, 'PACK', 4, 5, 37)",
                "insert into product (pr_id, pr_code, pr_tracekind) values (61, 'OB-P', 1)");
            // 61 padded to four digits gives 0061 and 37 padded to five gives 00037; each call
            // uses the number and raises it by one.
            Assert.Equal("006100037", LogicHandler.GetOutBoxCode("61", "1"));
            Assert.Equal("006100038", LogicHandler.GetOutBoxCode("61", "1"));
            // A second argument of 2, which differs from the product's pr_tracekind of 1, gives an
            // empty string and leaves the number alone, so after two codes it stands at 39.
            Assert.Equal("", LogicHandler.GetOutBoxCode("61", "2"));
            Assert.Equal("39", Db.Value("select bs_maxnum from barcodeset"));
        }
    }
}
