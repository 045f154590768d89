/*
 * Checks loading and unloading material at a station step. SetMaterialUp records a barcode against
 * a serial and moves the serial on to its next step, and SetMaterialDown takes it off again. Each
 * refusal is expected to return false with a fixed error text. Each test builds its own line
 * through Db.Line under a two-letter prefix, so rows of different tests don't meet. Each test also
 * passes the stepProduct id that the local Line helper answers.
 */
using MES接口;
using Xunit;

namespace MES接口.Tests
{
    public class MaterialTests
    {
        /// <summary>Line p with serial p-1 at step pA, the barcode p-BAR and a stepProduct row of pA, whose id it answers.</summary>
        static string Line(string p)
        {
            // The line's id is reused as the stepproduct id, so sp is the same number as the make
            // and craft ids.
            int id = Db.Line(p);
            Db.Serial(p, p + "-1", "A");
            // The barcode holds a remaining quantity of 25, which a batch load is expected to take
            // whole.
            Db.Run("insert into stepproduct (sp_id, sp_mothercode, sp_soncode, sp_stepcode, sp_craftcode) values (" + id + ", '" + p + "P', 'SON', '" + p + "A', '" + p + "CR')",
                "insert into barcode values ('" + p + "-BAR', 25)");
            return id.ToString();
        }

        [Fact]
        public void SetMaterialUp_BATCH_loads_the_barcodes_remaining_quantity_and_passes_the_step()
        {
            string sp = Line("MB");
            string error;
            // The type name is matched in any case: "batch", "Single" and "SINGLE" all pass.
            Assert.True(LogicHandler.SetMaterialUp("MB-1", "MBM", "MB-BAR", "SON", "MBS1", "MBE", sp, "batch", out error));
            // A batch load records the barcode's whole remaining quantity of 25 at step A, under
            // the make-craft code MBM.
            Assert.Equal("MBA|SON|25|MBM", Db.Value("select wm_concat(cm_stepcode||'|'||cm_soncode||'|'||cm_inqty||'|'||cm_mccode) from craftmaterial where cm_sncode='MB-1'"));
            // After the load, the serial waits for step B instead of A.
            Assert.Equal("MBB", Db.Value("select ms_nextstepcode from makeserial where ms_sncode='MB-1'"));
        }

        [Fact]
        public void SetMaterialUp_SINGLE_loads_one_and_refuses_a_loaded_barcode_or_another_type()
        {
            string sp = Line("MS");
            string error;
            Assert.True(LogicHandler.SetMaterialUp("MS-1", "MSM", "MS-BAR", "SON", "MSS1", "MSE", sp, "Single", out error));
            // A single load records a quantity of 1, where a batch load takes the barcode's 25.
            Assert.Equal("MSA|SON|1|MSM", Db.Value("select wm_concat(cm_stepcode||'|'||cm_soncode||'|'||cm_inqty||'|'||cm_mccode) from craftmaterial where cm_sncode='MS-1'"));
            Assert.Equal("MSB", Db.Value("select ms_nextstepcode from makeserial where ms_sncode='MS-1'"));
            // Loading the same barcode onto the same serial a second time is refused.
            Assert.False(LogicHandler.SetMaterialUp("MS-1", "MSM", "MS-BAR", "SON", "MSS1", "MSE", sp, "SINGLE", out error));
            Assert.Equal("条码已经上料", error);
            // BOX is neither single nor batch, so the call is refused before the new barcode
            // MS-BAR2 is looked at.
            Assert.False(LogicHandler.SetMaterialUp("MS-1", "MSM", "MS-BAR2", "SON", "MSS1", "MSE", sp, "BOX", out error));
            Assert.Equal("类型必须是single或者batch", error);
        }

        [Fact]
        public void SetMaterialDown_unloads_the_barcode_and_takes_it_off_the_steps_counts()
        {
            string sp = Line("MD");
            string error;
            Assert.True(LogicHandler.SetMaterialUp("MD-1", "MDM", "MD-BAR", "SON", "MDS1", "MDE", sp, "SINGLE", out error));
            Assert.True(LogicHandler.SetMaterialDown("MD-1", "MD-BAR", "MDA", "MDE", out error));
            Assert.Equal("0", Db.Value("select count(1) from craftmaterial where cm_sncode='MD-1'"));
            // After unloading, step A's in, out and ok counts of make MDM are all expected to read
            // 0.
            Assert.Equal("0|0|0", Db.Value("select mcd_inqty||'|'||mcd_outqty||'|'||mcd_okqty from makecraftdetail where mcd_macode='MDM' and mcd_stepcode='MDA'"));
            // The process log keeps one result per action, in the order they happened: first the
            // load, then the unload.
            Assert.Equal("上料成功,下料成功", Db.Value("select wm_concat(mp_result) from (select mp_result from makeprocess where mp_sncode='MD-1' order by mp_id) t"));
        }

        [Fact]
        public void SetMaterialDown_refuses_a_barcode_that_is_a_serial_of_the_line()
        {
            string sp = Line("MR");
            string error;
            // Four serials are written to test each refusal. MR-S1 (status 1) and MR-S0 (status 0)
            // both wait for MRC, MR-S2 has status 2, and MR-S3 (status 1) has just left MRA and
            // waits for MRB.
            Db.Run("insert into makeserial (ms_sncode, ms_status, ms_stepcode, ms_nextstepcode) values ('MR-S1', 1, 'MRB', 'MRC')",
                "insert into makeserial (ms_sncode, ms_status, ms_stepcode, ms_nextstepcode) values ('MR-S0', 0, 'MRB', 'MRC')",
                "insert into makeserial (ms_sncode, ms_status, ms_stepcode, ms_nextstepcode) values ('MR-S2', 2, 'MRB', 'MRC')",
                "insert into makeserial (ms_sncode, ms_status, ms_stepcode, ms_nextstepcode) values ('MR-S3', 1, 'MRA', 'MRB')");
            Assert.False(LogicHandler.SetMaterialDown("MR-1", "MR-S1", "MRA", "MRE", out error));
            // For status 1 the expected text ends with a newline, while the status 0 case just
            // below expects the same text without one.
            Assert.Equal("当前工序不是MRA\n", error);
            Assert.False(LogicHandler.SetMaterialDown("MR-1", "MR-S0", "MRA", "MRE", out error));
            Assert.Equal("当前工序不是MRA", error);
            Assert.False(LogicHandler.SetMaterialDown("MR-1", "MR-S2", "MRA", "MRE", out error));
            Assert.Equal("该序列号已经包装", error);
            Assert.False(LogicHandler.SetMaterialDown("MR-1", "MR-S3", "MRA", "MRE", out error));
            // MR-S3 is at the right step, but nothing has been loaded onto MR-1 yet.
            Assert.Equal("该序列号未上料，无需下料", error);
            Assert.True(LogicHandler.SetMaterialUp("MR-1", "MRM", "MR-BAR", "SON", "MRS1", "MRE", sp, "SINGLE", out error));
            // Once MR-BAR is loaded onto MR-1, the same call fails with a different text, asking
            // for the serial to unload.
            Assert.False(LogicHandler.SetMaterialDown("MR-1", "MR-S3", "MRA", "MRE", out error));
            Assert.Equal("请采集需要下料的序列号", error);
        }
    }
}
