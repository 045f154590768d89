using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

namespace MES接口
{
    /// <summary>
    /// Only static members are used at run time; creating an instance is needed solely to fill the
    /// static caller table that CheckCurrentStep reads.
    /// </summary>
    public class LogicHandler
    {
        /// <summary>
        /// Maps a caller identifier of the form "Module!Action" to the craftdetail flag column that
        /// must be nonzero at the current step. An empty value means CheckCurrentStep skips the
        /// flag check and accepts the scan as soon as the step matches. The table is static, so it
        /// is shared by every call and stays filled after the first construction.
        /// </summary>
        private static Dictionary<string, string> Caller_Field = new Dictionary<string, string>();
        /// <summary>
        /// Shared by all static methods below; SetAddressInfo declares its own local DataHelper of
        /// the same name, which hides this field inside that method.
        /// </summary>
        private static DataHelper dh = new DataHelper();
        /// <summary>
        /// One builder is reused by every method that assembles SQL text. Each method must Clear it
        /// before appending and call ToString before calling another method here that clears it
        /// too; SetTestNGDetail and UpdateMakeMessage call InsertMakeProcess and
        /// SetCollectionFinish only after their own statements have run.
        /// </summary>
        private static StringBuilder sql = new StringBuilder();
        /// <summary>
        /// 构造函数
        /// </summary>
        public LogicHandler()
        {
            #region MES系统定义各个模块采集调用标识(调用标识不能重复)
            // Dictionary.Add throws ArgumentException on a key that is already present, so without
            // this early return a second construction would fail on the first entry.
            if (Caller_Field.Count > 0) return;
            // Keys are matched exactly and case-sensitively by the indexer in CheckCurrentStep, so
            // a caller must pass the identifier spelled as it appears in this list; an unknown key
            // throws KeyNotFoundException there.
            Caller_Field.Add("Make!PackageCollection", "");//包装采集
            Caller_Field.Add("SMT!SMTFeeding", "");//SMT上料采集
            Caller_Field.Add("SMT!MaterialsWaring", "");//SMT物料报警
            Caller_Field.Add("SMT!ChangeLine", "");//换线采集
            Caller_Field.Add("Make!FeedingCollection", "");//上料采集
            // One of the few entries with a flag column: a test scan passes only when cd_iftest is
            // nonzero on the craft step the serial is at.
            Caller_Field.Add("Make!TestCollection", "cd_iftest");//测试采集
            Caller_Field.Add("Make!BoxUp", "");//箱装采集
            Caller_Field.Add("Make!Repair", "");//维修采集
            Caller_Field.Add("Make!SplitBoard", "");//板件拆分
            // "Make!SeqTransform" is checked against cd_ifsnchange, while "Special!SeqTransform"
            // below has an empty value and therefore skips the flag check.
            Caller_Field.Add("Make!SeqTransform", "cd_ifsnchange");//序列转换
            Caller_Field.Add("Quality!QCTask", "");//QC送检
            Caller_Field.Add("Quality!SamplingConfirm", "");//抽样复检
            Caller_Field.Add("Quality!BatchJudge", "");//批次判定
            Caller_Field.Add("Quality!BatchQuery", "");//批次查询
            Caller_Field.Add("Special!MixPackage", "");//混装采集
            Caller_Field.Add("Special!CancelCollection", "");//取消采集
            Caller_Field.Add("Special!SeqTransform", "");//序列转换
            Caller_Field.Add("Special!QCForce", "");//QC强制送检
            Caller_Field.Add("Specail!MendLabel", "");//补打包装标签
            Caller_Field.Add("Special!BoxSplit", "");//箱体拆分
            Caller_Field.Add("Warehouse!In", "");//入库采集(小箱标签号)
            Caller_Field.Add("Warehouse!Out", "");//出库采集(小箱标签号)
            Caller_Field.Add("Warehouse!FinishedProductIn", "");//成品入库
            Caller_Field.Add("Warehouse!FinishedProductOut", "");//成品出库
            Caller_Field.Add("Warehouse!PalletWeigh", "");//栈板区称重
            Caller_Field.Add("Query!ExeProgress", "");//制造单进展追踪
            Caller_Field.Add("Quert!RealTime", "");//实时产出查询
            Caller_Field.Add("Query!OnlineTraceBack", "");//在线序列号追溯
            Caller_Field.Add("Query!ProductTraceBack", "");//离线成品追溯
            Caller_Field.Add("Setup!ScaleTest", "");//电子称测试
            Caller_Field.Add("Setup!PrinterTest", "");//标签打印机测试
            Caller_Field.Add("Setup!LabelMaintain", "");//标签模板维护
            Caller_Field.Add("PDA!RawMaterialOut", "");//原料接收
            Caller_Field.Add("PDA!FinishedProductOut", "");//成品发货
            Caller_Field.Add("PDA!RawMaterialIn", "");//原料入库
            Caller_Field.Add("PDA!FinishedProductIn", "");//成本入库
            Caller_Field.Add("Stock!Split", "");//拆箱/扫描补单
            Caller_Field.Add("Stock!Combine", "");//拼箱
            Caller_Field.Add("Stock!BarcodeInf", "");//条码信息
            Caller_Field.Add("Stock!WarehouseTransform", "");//仓库转移
            Caller_Field.Add("Sotck!StorageTransform", "");//仓位转移
            // The OQC sampling caller checks cd_ifoqc, the same column that CheckNextStepIfQC
            // reads to decide whether a step feeds a QC batch.
            Caller_Field.Add("OQC!SamplingDataCollection", "cd_ifoqc");//抽检数据采集
            Caller_Field.Add("Make!FuselageLabelPrint", "");//机身标签打印
            Caller_Field.Add("Make!ColorBoxLabelPrint", "");//彩盒标签打印
            Caller_Field.Add("Make!CartonBoxWeigh", "");//小箱称重
            // Colour-box weighing is gated by cd_ifinput, and the two entries that follow share
            // cd_ifpack, so big-box and pallet weighing pass or fail on the same craft flag.
            Caller_Field.Add("Make!ColorBoxWeigh", "cd_ifinput");//彩盒称重
            Caller_Field.Add("Make!BigBoxWeigh", "cd_ifpack");//大箱称重
            Caller_Field.Add("Make!PalletWeigh", "cd_ifpack");//栈板称重
            #endregion
        }

        #region 方法定义
        /// <summary>
        /// 将数组字符串中的每个字符串连接成一个以“,”间隔的字符串
        /// </summary>
        /// <param name="Fields"></param>
        /// <returns></returns>
        public static string AddField(string[] Fields)
        {
            // The seed is one space, so the result starts with a space: {"a","b"} builds " a,b,"
            // and the final Substring trims it to " a,b". A null array throws
            // NullReferenceException in the foreach.
            string FieldsStr = " ";

            foreach (string fields in Fields)
            {
                FieldsStr = FieldsStr + fields + ",";
            }

            // Drops the last character, which is the trailing comma; with an empty array the seed
            // " " is the only character, so the result is an empty string.
            return FieldsStr.Substring(0, FieldsStr.Length - 1);
        }
        /// <summary>
        /// 判断当前工单步骤数据是否存在
        /// </summary>
        /// <param name="iSnCode"></param>
        /// <param name="iMakeCode"></param>
        /// <param name="iSourceCode"></param>
        /// <param name="oErrorMessage"></param>
        /// <returns></returns>
        public static bool CheckCurrentStep(string iSnCode, string iMakeCode, string iSourceCode, string iCaller, out string oErrorMessage)
        {
            // Returns true only when the serial's next step in makeserial equals the station's
            // step and, for callers with a flag column, that column is nonzero at that step; every
            // false return sets oErrorMessage.
            string NextStepCode = "";
            string CheckStep = "";
            string StepName = "";
            oErrorMessage = "";
            // Only the empty string is rejected here; a null serial goes on to the query.
            if (iSnCode == "")
            {
                oErrorMessage = "序列号不能为空值";
                return false;
            }
            else
            {
                // The same input fills both :SnCode and :Psn, so the serial may be given either as
                // its own code or as its PSN, limited to the given make. An empty result means the
                // serial has no step left or does not exist, which is the message at the last
                // else.
                NextStepCode = dh.getFieldDataByCondition("makeserial", "ms_nextstepcode", "(ms_sncode=:SnCode or ms_psn=:Psn) and ms_makecode=:MakeCode", iSnCode, iSnCode, iMakeCode).ToString();
                if (NextStepCode != "")
                {

                    // Reads the station's step code and name from the source table; if the
                    // resource has no row, Rows[0] inside the helper throws instead of producing a
                    // message.
                    GetStepCodeAndNameBySource(iSourceCode, ref CheckStep, ref StepName);

                    // Plain string equality; a serial whose ms_nextstepcode differs from the
                    // station step falls to the mismatch message naming both steps.
                    if (NextStepCode == CheckStep)
                    {
                        // Indexing throws KeyNotFoundException for a caller that is not in the
                        // table, and throws for every caller if no LogicHandler has been
                        // constructed yet.
                        if (Caller_Field[iCaller] != "")
                        {
                            // Counts craftdetail rows of the craft used by the serial's make where
                            // the step matches and the mapped flag column is nonzero. The column
                            // name is pasted into the text from the caller table, so only values
                            // in that table reach the SQL. This query matches ms_sncode only, not
                            // ms_psn.
                            sql.Clear();
                            sql.Append("select count(0) count from makeserial left join make on ma_code=ms_makecode left join craft on cr_code=ma_craftcode ");
                            sql.Append("left join craftdetail on cd_crid=cr_id where ms_sncode=:SnCode"
                                + " and cd_stepcode=:StepCode"
                                + " and "
                                + Caller_Field[iCaller] + " <> 0");
                            // The count comes back as the first cell; any value other than "0"
                            // means the step carries the flag and the scan is accepted.
                            if ((dh.ExecuteSql(sql.ToString(), "select", iSnCode, CheckStep) as DataTable).Rows[0][0].ToString() != "0")
                            {
                                return true;
                            }
                            else
                            {
                                string errorMessage = "";
                                switch (Caller_Field[iCaller])
                                {
                                    case "cd_ifinput":
                                        errorMessage = "上料采集";
                                        if (!CheckMakeStatus(iSnCode))
                                        {
                                            oErrorMessage = "工单的状态必须是已下放";
                                            return false;
                                        }
                                        break;
                                    case "cd_ifoqc":
                                        errorMessage = "OQC";
                                        if (!CheckMakeStatus(iSnCode))
                                        {
                                            oErrorMessage = "工单的状态必须是已下放";
                                            return false;
                                        }
                                        break;
                                    case "cd_ifpack":
                                        errorMessage = "包装采集";
                                        if (!CheckMakeStatus(iSnCode))
                                        {
                                            oErrorMessage = "工单的状态必须是已下放";
                                            return false;
                                        }
                                        break;
                                    case "cd_ifsnchange":
                                        errorMessage = "序列转换";
                                        if (!CheckMakeStatus(iSnCode))
                                        {
                                            oErrorMessage = "工单的状态必须是已下放";
                                            return false;
                                        }
                                        break;
                                    case "cd_iftest":
                                        errorMessage = "测试采集";
                                        if (!CheckMakeStatus(iSnCode))
                                        {
                                            oErrorMessage = "工单的状态必须是已下放";
                                            return false;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                // Reached when the make is STARTED but the step lacks the flag,
                                // for example a test scan at a step whose cd_iftest is 0 yields
                                // "current step is not" followed by the test label.
                                oErrorMessage = "当前工序不是" + errorMessage + "工序";
                                return false;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // The message shows the serial's own next step code next to the station's
                        // step name, so an operator can see which station the serial belongs at.
                        oErrorMessage = "序列号" + iSnCode
                                    + "的当前工序是" + NextStepCode
                                    + "，当前岗位的工序是"
                                    + StepName;
                        return false;
                    }
                }
                else
                {
                    oErrorMessage = "序列号" + iSnCode + "无可继续执行工序(已完工或者序列号不存在)";
                    return false;
                }
            }
        }
        /// <summary>
        /// 判断工单的状态是否为已下放
        /// </summary>
        /// <param name="iSncode"></param>
        /// <returns></returns>
        private static bool CheckMakeStatus(string iSncode)
        {
            // Joins by serial only, with no make filter, and accepts only the exact status text
            // "STARTED"; any other status, or no matching row, returns false.
            if (dh.getFieldDataByCondition("makeserial left join make on ms_makecode=ma_code", "ma_statuscode", "ms_sncode=:SnCode", iSncode).ToString() == "STARTED")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 判断当前工单的序列号是否第一序列号
        /// </summary>
        /// <param name="iSncode"></param>
        /// <param name="iMakecode"></param>
        /// <param name="iSourceCode"></param>
        /// <returns></returns>
        public static bool CheckIfFirstMakeSerial(string iSncode, string iMakecode, string iSourceCode)
        {
            // Accepts a serial at a station only when the station's step is the first line of the
            // make's routing, and then creates the makeserial row if it is missing. The step comes
            // straight from the source table.
            string FirstStep = GetStepCodeBySource(iSourceCode);
            // The lowest mcd_detno of the make's routing marks its first step.
            DataTable TempDt = (DataTable)dh.ExecuteSql("select  min(mcd_detno) detno from makecraftdetail where mcd_macode=:MakeCode", "select", iMakecode);
            string FirstMakeCraftDetNo=TempDt.Rows[0]["detno"].ToString();
            // The station step must sit on that lowest detail number; a station on any later step
            // returns false without inserting anything.
            if (dh.getRowCount("makecraftdetail", "mcd_stepcode=:StepCode and mcd_macode=:MakeCode and mcd_detno =:DetNo", FirstStep, iMakecode, FirstMakeCraftDetNo) > 0)
            {
                // An existing serial for this make is left untouched, so scanning the same serial
                // twice at the first station still returns true.
                if (!dh.CheckExist("MakeSerial", "ms_sncode=:SnCode and ms_makecode=:MakeCode", iSncode, iMakecode))
                {
                    sql.Clear();
                    // Creates the serial with ms_status 0 and ms_nextstepcode set to the first
                    // step, which is what lets CheckCurrentStep accept it at the same station
                    // next. The arguments follow the placeholder order: the serial for :Code and
                    // :SnCode, the first step for :NextStep and :StepCode, then the make code.
                    sql.Append("Insert into MakeSerial (ms_id, ms_code, ms_sncode ,ms_prodcode, ms_indate,");
                    sql.Append("ms_wccode,ms_craftcode,ms_craftname,ms_nextstepcode,ms_status,ms_makecode) select MAKESERIAL_SEQ.NEXTVAL,");
                    sql.Append(":Code,:SnCode,ma_prodcode,sysdate,ma_wccode,ma_craftcode,ma_craftname,:NextStep,0,ma_code ");
                    sql.Append("from make left join makecraftdetail on ma_code =mcd_macode and mcd_stepcode=:StepCode where ma_code=:MakeCode");                    
                    dh.ExecuteSql(sql.ToString(), "insert", iSncode, iSncode, FirstStep, FirstStep, iMakecode);
                }
                // True covers both cases, a newly inserted serial and one that already existed.
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 检查制造品的下一个QC检测工序
        /// </summary>
        /// <param name="iMakeCode">制造单号</param>
        /// <param name="iStepCode">当前工序编号</param>
        /// <param name="iCraftCode">即将报工的制造品的工艺流程编号</param>
        /// <param name="iUserName">员工号户名</param>
        /// <param name="oErrorMessage">错误信息</param>
        /// <returns></returns>
        public static bool CheckNextStepIfQC(string iMakeCode,string iStepCode ,string iCraftCode,string iUserName, out string oErrorMessage)
        {
            // Counts serials toward the make's current QC check number and, when the count reaches
            // the product's QC batch size, writes an OQCBatch with its details and starts a new
            // check number.
            oErrorMessage = "";

            // cd_ifoqc of the craft step decides whether the step feeds QC; "0" or an empty result
            // returns false with the not-QC message.
            string CheckStepIf = dh.getFieldDataByCondition("craft left join  craftdetail on cd_crid=cr_id", "cd_ifoqc", "cr_code=:CraftCode and cd_stepcode=:StepCode", iCraftCode, iStepCode).ToString();
            if (CheckStepIf != "0" && CheckStepIf != "")
            {
                // Reads the running count on the make and the batch size on its product in one
                // row; no row means the make code is unknown.
                DataTable BatchCheckCount = dh.getFieldsDataByCondition("make left join product on ma_prodcode=pr_code", new string[] { "ma_nowcheckqty", "pr_qcbatchqty" }, "ma_code=:MakeCode", iMakeCode);
                if (BatchCheckCount.Rows.Count > 0)
                {
                    string ma_nowCheckQty = BatchCheckCount.Rows[0]["ma_nowcheckqty"].ToString();
                    string pr_qcBatchQty = BatchCheckCount.Rows[0]["pr_qcbatchqty"].ToString();

                    // Empty values count as 0. Example: with ma_nowcheckqty 50 and pr_qcbatchqty
                    // 50, 50 >= 50 closes the batch; with an empty batch size the limit is 0, so
                    // every call closes one. int.Parse throws FormatException on a non-integer
                    // text.
                    if (int.Parse(ma_nowCheckQty == "" ? "0" : ma_nowCheckQty) >= int.Parse(pr_qcBatchQty == "" ? "0" : pr_qcBatchQty))
                    {
                        // The batch header takes a new sequence id, the make's current check
                        // number, status UNCHECK and the running count as its quantity.
                        string OQCBatch_ID = dh.GetSEQ("OQCBatch_SEQ");
                        string OQCBatch_No=dh.getFieldDataByCondition("make", "ma_checkno", "ma_code=:MakeCode", iMakeCode).ToString();
                        sql.Clear();
                        sql.Append("insert into OQCBatch  (ob_id, ob_checkno,ob_source,ob_indate,ob_checkman,ob_batchqty,ob_status)");
                        sql.Append(" values(:ID,:CheckNo, '工序',sysdate, :UserName,:BatchQty,'UNCHECK')");
                        dh.ExecuteSql(sql.ToString(), "insert", OQCBatch_ID, OQCBatch_No, iUserName, ma_nowCheckQty);
                        sql.Clear();
                        // Copies every serial stamped with the old check number into the batch
                        // detail, each with its outer box and make.
                        sql.Append("insert into OQCBatchDetail (obd_id,obd_obid,obd_sncode,obd_outboxcode,obd_makecode,obd_checkno,obd_builddate) select ");
                        sql.Append("OQCBatchDetail_SEQ.nextval,:ID,ms_sncode,ms_outboxcode,ms_makecode,ms_checkno,sysdate from makeserial where ms_checkno=:CheckNo");
                        dh.ExecuteSql(sql.ToString(),"insert", OQCBatch_ID, OQCBatch_No);
                        // Gives the make a fresh check number from the "Make!CheckQC" serial
                        // generator and resets the count to 0, so later serials start the next
                        // batch.
                        dh.UpdateByCondition("make","ma_checkno=:CheckNo,ma_nowcheckqty=0","ma_code=:MakeCode", dh.GetSerialNumberByCaller("Make!CheckQC"), iMakeCode);
                    }
                    else
                    {
                        // A make without a check number gets one here with a zero count.
                        if (dh.getFieldDataByCondition("make", "ma_checkno", "ma_code=:MakeCode", iMakeCode).ToString() == "")
                        {
                            string CheckCode=dh.GetSerialNumberByCaller("Make!CheckQC");
                            dh.UpdateByCondition("make", "ma_checkno=:CheckNo,ma_nowcheckqty=0", "ma_code=:MakeCode", CheckCode, iMakeCode);
                        }
                        else 
                        {
                            // Stamps every serial of the make that has no check number yet with
                            // the make's current one, then adds 1 to the count. This branch is the
                            // only place in the method that sets ms_checkno on serials.
                            dh.UpdateByCondition("makeserial", "ms_checkno=(select ma_checkno from make where ma_code=:MakeCode)", "ms_makecode=:MsMakeCode and ms_checkno is null", iMakeCode, iMakeCode);
                            dh.UpdateByCondition("make", "ma_nowcheckqty= ma_nowcheckqty+1 ", "ma_code=:MakeCode", iMakeCode);

                        }
                    }
                    // Every path past the make lookup returns true, whether a batch was closed, a
                    // number created or the count raised.
                    return true;
                }
                else
                {
                    oErrorMessage = "制造单号不存在";
                    return false;
                }
            }
            else
            {
                oErrorMessage = "当前工序的下一工序不是QC检测";
                return false;
            }
            
        }
        /// <summary>
        /// 检查用户的登录信息是否正确
        /// </summary>
        /// <param name="iUserCode">员工号</param>
        /// <param name="iPassWord">密码</param>
        /// <param name="oErrorMessage">错误信息内容</param>
        /// <returns></returns>
        public static bool CheckUserLogin(string iUserCode, string iPassWord, out string oErrorMessage)
        {
            // True when an employee row matches both code and password exactly; the local sql
            // string hides the shared builder field here.
            oErrorMessage = "";
            string sql = "select em_code from employee where em_code=:UserName and em_password =:PassWord";
            DataTable TempTable = (DataTable)dh.ExecuteSql(sql, "select", new object[] { iUserCode, iPassWord });
            if (TempTable.Rows.Count > 0)
            {
                return true;
            }
            else
            {
                oErrorMessage = "用户名密码不正确!";
                return false;
            }

        }
        /// <summary>
        /// 检查岗位和用户信息是否正确
        /// </summary>
        /// <param name="iUserCode">员工号</param>
        /// <param name="iPassWord">密码</param>
        /// <param name="iUserSource">QC抽检岗位资源</param>
        /// <param name="oErrorMessage">错误信息</param>
        /// <returns></returns>
        public static bool CheckUserLoginAndSource(string iUserCode, string iPassWord, string iUserSource, out string oErrorMessage)
        {
            // Checks the password first, then requires that one of the user's group resources,
            // limited to resources in AUDITED status, equals iUserSource.
            oErrorMessage = "";
            string sql = "select em_code from employee where em_code=:UserName and em_password =:PassWord";
            DataTable TempTable = (DataTable)dh.ExecuteSql(sql, "select", new object[] { iUserCode, iPassWord });
            if (TempTable.Rows.Count > 0)
            {
                // Resources come through the employee's groups: empgroup gives groups,
                // userresource gives each group's resources, and source filters by audit status.
                TempTable = dh.getFieldsDatasByCondition("cs$empgroup left join cs$userresource on ur_groupcode=eg_groupcode left join source on ur_resourcecode=sc_code"
                    , new string[] { "ur_resourcecode" }, "eg_emcode = :UserCode and sc_statuscode='AUDITED'", iUserCode);
                if (TempTable.Rows.Count > 0)
                {
                    // Exact, case-sensitive comparison against each resource code; the first match
                    // returns true.
                    for (int i = 0; i < TempTable.Rows.Count; i++)
                    {
                        if (TempTable.Rows[i]["ur_resourcecode"].ToString() == iUserSource)
                        {
                            return true;
                        }
                    }
                    oErrorMessage = "岗位资源编号错误或者未审核！";
                    return false;
                }
                else
                {
                    oErrorMessage = "岗位资源不存在!";
                    return false;
                }
            }
            else
            {
                oErrorMessage = "用户名密码错误!";
                return false;
            }
        }
        /// <summary>
        /// 通过制造单获取序列号地址
        /// </summary>
        /// <param name="iSnCode">序列号</param>
        /// <param name="iMakeCode">制造单号</param>
        /// <param name="oMac">mac地址</param>
        /// <param name="oBT">蓝牙地址</param>
        /// <param name="oCode1">系统扩展代码1</param>
        /// <param name="oCode2">系统迁移代码2</param>
        /// <param name="oCode3">系统扩展代码3</param>
        /// <param name="oErrorMessage">错误信息</param>
        /// <returns></returns>
        public static bool GetAddressRangeByMakeCode(string iSnCode, string iMakeCode, out string oMac, out string oBT, out string oCode1, out string oCode2, out string oCode3, out string oErrorMessage)
        {
            // Returns an address set in three tiers: the one already on the serial, one already
            // bound in MakeIMEIList, or the first free list row, which is then bound. ms_id
            // carries the list row id only for that last update.
            string ms_id = "";
            oMac = "";
            oBT = "";
            oCode1 = "";
            oCode2 = "";
            oCode3 = "";
            oErrorMessage = "";
            // Without a makeserial row for the serial and make, the method fails with the
            // not-exist message and never looks at the list.
            DataTable temp = dh.getFieldsDataByCondition("MakeSerial", new string[] { "ms_id", "ms_mac", "ms_bt", "ms_othcode1", "ms_othcode2", "ms_othcode3" },
                "ms_sncode=:SnCode and ms_makecode=:MakeCode", iSnCode, iMakeCode);
            if (temp.Rows.Count > 0)
            {
                // An address counts as present only when ms_mac is non-empty; the other address
                // fields are returned as stored, even if empty.
                if (temp.Rows[0]["ms_mac"].ToString() != "")
                {
                    ms_id = temp.Rows[0]["ms_id"].ToString();
                    oMac = temp.Rows[0]["ms_mac"].ToString();
                    oBT = temp.Rows[0]["ms_bt"].ToString();
                    oCode1 = temp.Rows[0]["ms_othcode1"].ToString();
                    oCode2 = temp.Rows[0]["ms_othcode2"].ToString();
                    oCode3 = temp.Rows[0]["ms_othcode3"].ToString();
                    return true;
                }
                else
                {
                    // A list row already bound to this serial and make is returned as-is, which is
                    // the usual path on a second call.
                    temp = dh.getFieldsDataByCondition("MakeIMEIList", new string[] { "mil_id","mil_mac", "mil_bt", "mil_meid", "mil_netcode", "mil_psn",
                                        "mil_imei1","mil_imei2","mil_imei3","mil_othcode1","mil_othcode2","mil_othcode3" }, "mil_sncode=:SnCode and mil_makecode=:MakeCode", iSnCode, iMakeCode);
                    if (temp.Rows.Count > 0)
                    {
                        ms_id = temp.Rows[0]["mil_id"].ToString();
                        oMac = temp.Rows[0]["mil_mac"].ToString();
                        oBT = temp.Rows[0]["mil_bt"].ToString();
                        oCode1 = temp.Rows[0]["mil_othcode1"].ToString();
                        oCode2 = temp.Rows[0]["mil_othcode2"].ToString();
                        oCode3 = temp.Rows[0]["mil_othcode3"].ToString();
                        return true;
                    }
                    else 
                    {
                        // A free row has both serial and make empty; with no ordering, which free
                        // row comes first depends on the order the query returns.
                        temp = dh.getFieldsDataByCondition("MakeIMEIList", new string[] { "mil_id","mil_mac", "mil_bt", "mil_meid", "mil_netcode", "mil_psn",
                                        "mil_imei1","mil_imei2","mil_imei3","mil_othcode1","mil_othcode2","mil_othcode3" }, "mil_sncode is null and mil_makecode is null");
                        if (temp.Rows.Count > 0)
                        {
                            ms_id = temp.Rows[0]["mil_id"].ToString();
                            oMac = temp.Rows[0]["mil_mac"].ToString();
                            oBT = temp.Rows[0]["mil_bt"].ToString();
                            oCode1 = temp.Rows[0]["mil_othcode1"].ToString();
                            oCode2 = temp.Rows[0]["mil_othcode2"].ToString();
                            oCode3 = temp.Rows[0]["mil_othcode3"].ToString();
                            dh.UpdateByCondition("MakeIMEIList", "mil_sncode=:SnCode,mil_makecode=:MakeCode,mil_status='已使用'", "mil_id=:ID", iSnCode, iMakeCode, ms_id);                            
                            return true;
                        }
                        else
                        {
                            oErrorMessage = "当前序列号无可分配地址";
                            return false;
                        }
                    }
                }
            }
            else
            {
                oErrorMessage = "序列号不存在";
                return false;
            }
        }
        /// <summary>
        /// 获取IMEI和NET和其他的代码地址 
        /// </summary>
        /// <param name="iSnCode">序列号</param>
        /// <param name="iMakeCode">制造单号</param>
        /// <param name="iIMEI1">线号/订单号</param>
        /// <param name="iNetCode">电话机型/批次号</param>
        /// <param name="oIMEI1"></param>
        /// <param name="oIMEI2"></param>
        /// <param name="oIMEI3"></param>
        /// <param name="oMEID"></param>
        /// <param name="oNetCode"></param>
        /// <param name="oPSN"></param>
        /// <param name="oMac"></param>
        /// <param name="oBT"></param>
        /// <param name="oCode1"></param>
        /// <param name="oCode2"></param>
        /// <param name="oCode3"></param>
        /// <param name="oErrorMessage"></param>
        /// <returns></returns>
        public static bool GetIMEIOrNetCodeRange(string iSnCode, string iMakeCode, string iIMEI1,string iNetCode, out string oIMEI1, out string oIMEI2, out string oIMEI3, out string oMEID, out string oNetCode, out string oPSN, out string oMac, out string oBT, out string oCode1, out string oCode2, out string oCode3, out string oErrorMessage)
        {
            // Same three-tier lookup as GetAddressRangeByMakeCode, but every tier also filters on
            // ms_netcode or mil_netcode and ms_imei1 or mil_imei1 containing the given texts, and
            // all twelve address fields are returned.
            string ms_id = "";
            oBT = "";
            oMEID = "";
            oMac = "";
            oPSN = "";
            oNetCode = "";
            oIMEI1 = "";
            oIMEI2 = "";
            oIMEI3 = "";
            oCode1 = "";
            oCode2 = "";
            oCode3 = "";
            oErrorMessage = "";
            // The serial row must match both substring filters; a serial whose stored net code
            // does not contain iNetCode is reported with the serial-not-found message. A row whose
            // filtered column is NULL never matches LIKE, even with an empty filter.
            DataTable temp = dh.getFieldsDataByCondition("MakeSerial", new string[] { "ms_id", "ms_mac", "ms_bt", "ms_meid", "ms_netcode", "ms_psn",
                                        "ms_imei1","ms_imei2","ms_imei3","ms_othcode1","ms_othcode2","ms_othcode3" },
                "ms_sncode=:SnCode and ms_makecode=:MakeCode and ms_netcode like '%'||:NetCode||'%' and ms_imei1 like '%'||:IMEI1||'%'", iSnCode, iMakeCode, iNetCode, iIMEI1);
            if (temp.Rows.Count > 0)
            {
                if (temp.Rows[0]["ms_mac"].ToString() != "")
                {
                    ms_id = temp.Rows[0]["ms_id"].ToString();
                    oMac = temp.Rows[0]["ms_mac"].ToString();
                    oBT = temp.Rows[0]["ms_bt"].ToString();
                    oPSN = temp.Rows[0]["ms_psn"].ToString();
                    oNetCode = temp.Rows[0]["ms_netcode"].ToString();
                    oMEID = temp.Rows[0]["ms_meid"].ToString();
                    oIMEI1 = temp.Rows[0]["ms_imei1"].ToString();
                    oIMEI2 = temp.Rows[0]["ms_imei2"].ToString();
                    oIMEI3 = temp.Rows[0]["ms_imei3"].ToString();
                    oCode1 = temp.Rows[0]["ms_othcode1"].ToString();
                    oCode2 = temp.Rows[0]["ms_othcode2"].ToString();
                    oCode3 = temp.Rows[0]["ms_othcode3"].ToString();
                    return true;
                }
                else
                {
                    // Tier two: a list row already bound to this serial and make and matching both
                    // filters.
                    temp = dh.getFieldsDataByCondition("MakeIMEIList", new string[] { "mil_id", "mil_mac", "mil_bt", "mil_meid", "mil_netcode", "mil_psn",
                                        "mil_imei1","mil_imei2","mil_imei3","mil_othcode1","mil_othcode2","mil_othcode3" },
                        "mil_sncode=:SnCode and mil_makecode=:MakeCode  and mil_netcode like '%'||:NetCode||'%' and mil_imei1 like '%'||:IMEI1||'%'", iSnCode, iMakeCode, iNetCode, iIMEI1);
                    if (temp.Rows.Count > 0)
                    {
                        ms_id = temp.Rows[0]["mil_id"].ToString();
                        oMac = temp.Rows[0]["mil_mac"].ToString();
                        oBT = temp.Rows[0]["mil_bt"].ToString();
                        oPSN = temp.Rows[0]["mil_psn"].ToString();
                        oNetCode = temp.Rows[0]["mil_netcode"].ToString();
                        oMEID = temp.Rows[0]["mil_meid"].ToString();
                        oIMEI1 = temp.Rows[0]["mil_imei1"].ToString();
                        oIMEI2 = temp.Rows[0]["mil_imei2"].ToString();
                        oIMEI3 = temp.Rows[0]["mil_imei3"].ToString();
                        oCode1 = temp.Rows[0]["mil_othcode1"].ToString();
                        oCode2 = temp.Rows[0]["mil_othcode2"].ToString();
                        oCode3 = temp.Rows[0]["mil_othcode3"].ToString();
                        return true;
                    }
                    else
                    {
                        // Tier three: a free list row that matches the filters; the arguments are
                        // only the two filter values because this condition has no serial or make
                        // placeholders.
                        temp = dh.getFieldsDataByCondition("MakeIMEIList", new string[] { "mil_id", "mil_mac", "mil_bt", "mil_meid", "mil_netcode", "mil_psn",
                                        "mil_imei1","mil_imei2","mil_imei3","mil_othcode1","mil_othcode2","mil_othcode3" }, "mil_sncode is null and mil_makecode is null and mil_netcode like '%'||:NetCode||'%' and mil_imei1 like '%'||:IMEI1||'%' ", iNetCode, iIMEI1);
                        if (temp.Rows.Count > 0)
                        {
                            ms_id = temp.Rows[0]["mil_id"].ToString();
                            oMac = temp.Rows[0]["mil_mac"].ToString();
                            oBT = temp.Rows[0]["mil_bt"].ToString();
                            oPSN = temp.Rows[0]["mil_psn"].ToString();
                            oNetCode = temp.Rows[0]["mil_netcode"].ToString();
                            oMEID = temp.Rows[0]["mil_meid"].ToString();
                            oIMEI1 = temp.Rows[0]["mil_imei1"].ToString();
                            oIMEI2 = temp.Rows[0]["mil_imei2"].ToString();
                            oIMEI3 = temp.Rows[0]["mil_imei3"].ToString();
                            oCode1 = temp.Rows[0]["mil_othcode1"].ToString();
                            oCode2 = temp.Rows[0]["mil_othcode2"].ToString();
                            oCode3 = temp.Rows[0]["mil_othcode3"].ToString();
                            // Binding the row marks it used, so it drops out of the free pool for
                            // later serials.
                            dh.UpdateByCondition("MakeIMEIList", "mil_sncode=:SnCode,mil_makecode=:MakeCode,mil_status='已使用'","mil_id=:ID", iSnCode, iMakeCode, ms_id);                            
                            

                            return true;
                        }
                        else
                        {
                            oErrorMessage = "当前序列号无可分配地址";
                            return false;
                        }
                    }
                }
            }
            else
            {
                oErrorMessage = "序列号不存在";
                return false;
            }
        }
        /// <summary>
        /// 获取序列号唯一的制造单信息
        /// </summary>
        /// <param name="iSnCode">序列号</param>
        /// <param name="oMakeCode">制造单单号</param>
        /// <param name="oErrorMessage">错误信息</param>
        /// <returns></returns>
        public static bool GetMakeInfo(string iSnCode, out string oMakeCode,out string oErrorMessage)
        {
            oErrorMessage = "";
            // Picks the make of the serial's most recent makeserial row by ms_indate; the serial
            // fills both placeholders. If two rows share the latest date, the value is the first
            // returned.
            oMakeCode = dh.getFieldDataByCondition("MakeSerial", "ms_makecode", "ms_sncode=:SnCode and ms_indate in (select max(ms_indate) from makeserial where ms_sncode=:MaxSnCode)", iSnCode, iSnCode).ToString();
            if (oMakeCode != "")
            {
                return true;
            }
            else
            {
                oErrorMessage = "当前序列号不存在生产记录";
                return false;
            }
        }
        /// <summary>
        /// 获取OQC批次信息
        /// </summary>
        /// <param name="iSnCode">序列号</param>
        /// <param name="iOutBoxCode">箱号</param>
        /// <param name="iCheckNo">批次号</param>
        /// <param name="iOQCStep">当前抽检步骤</param>
        /// <param name="oErrorMessage">错误信息</param>
        /// <returns></returns>
        public static DataTable[] GetOQCBatch(string iSnCode, string iOutBoxCode, string iCheckNo,string iOQCStep, out string oErrorMessage)
        {
            // Finds a check number from one of three inputs, in this priority: a given check
            // number, then a serial, then an outer box, and hands it to GetBatch. Lookup failures
            // return null with a message; GetBatch itself always returns an array.
            oErrorMessage = "";
            string sql;
            string TempCheckNo = "";
            DataTable temp;
            if (iCheckNo != "")
            {
                return GetBatch(iCheckNo, iOQCStep, out oErrorMessage);
            }
            else
            {
                // A non-empty serial wins over the box code; the box is used only when the serial
                // is empty.
                if (iSnCode != "")
                {
                    // Matches the serial or the PSN, and the first row's check number is used.
                    sql = "select  ms_checkno  from makeserial where ms_sncode=:SnCode or ms_psn=:Psn";
                    temp = (DataTable)dh.ExecuteSql(sql, "select", iSnCode, iSnCode);
                    if (temp.Rows.Count == 0)
                    {
                        oErrorMessage = "序列号不存在";
                        return null;
                    }
                    else
                    {
                        if (temp.Rows[0]["ms_checkno"].ToString() == "")
                        {
                            oErrorMessage = "该序列号没有送检批次号";
                            return null;
                        }
                        TempCheckNo = temp.Rows[0]["ms_checkno"].ToString();
                    }

                }
                else if (iOutBoxCode != "")
                {
                    // Serials in the box are found through MES_PACKAGE_VIEW; only the first row's
                    // check number is read, so other serials in the box are not compared.
                    sql = "select ms_checkno from MES_PACKAGE_VIEW left join makeserial on v_barcode=ms_sncode where  v_outboxcode=:OutBoxCode ";
                    temp = (DataTable)dh.ExecuteSql(sql, "select", iOutBoxCode);
                    if (temp.Rows.Count == 0)
                    {
                        oErrorMessage = "该箱号不存在";
                        return null;
                    }
                    else
                    {
                        if (temp.Rows[0]["ms_checkno"].ToString() == "")
                        {
                            oErrorMessage = "该箱号没有送检批次号";
                            return null;
                        }

                        TempCheckNo = temp.Rows[0]["ms_checkno"].ToString();
                    }

                }
                // TempCheckNo is still empty here only when both the serial and the box code were
                // empty, since every other path has returned or set it.
                if (TempCheckNo != "")
                {
                    return GetBatch(TempCheckNo, iOQCStep, out oErrorMessage);
                }
                else
                {
                    oErrorMessage = "送检批次不存在";
                    return null;
                }
            }
        }
        /// <summary>
        /// 获取序列号的所有信息
        /// </summary>
        /// <param name="iSnCode"></param>
        /// <param name="oIMEI1"></param>
        /// <param name="oIMEI2"></param>
        /// <param name="oIMEI3"></param>
        /// <param name="oMEID"></param>
        /// <param name="oNetCode"></param>
        /// <param name="oPSN"></param>
        /// <param name="oMac"></param>
        /// <param name="oBT"></param>
        /// <param name="oCode1"></param>
        /// <param name="oCode2"></param>
        /// <param name="oCode3"></param>
        /// <param name="oErrorMessage"></param>
        /// <returns></returns>
        public static bool GetSNAllInfo(string iSnCode, out string oIMEI1, out string oIMEI2, out string oIMEI3, out string oMEID, out string oNetCode, out string oPSN, out string oMac, out string oBT, out string oCode1, out string oCode2, out string oCode3, out string oErrorMessage)
        {

            // Resolves the serial's latest make through GetMakeInfo and returns all address fields
            // from that makeserial row.
            oBT = "";
            oMEID = "";
            oMac = "";
            oPSN = "";
            oNetCode = "";
            oIMEI1 = "";
            oIMEI2 = "";
            oIMEI3 = "";
            oCode1 = "";
            oCode2 = "";
            oCode3 = "";
            oErrorMessage = "";
            string MakeCode;
            GetMakeInfo(iSnCode, out MakeCode, out oErrorMessage);
            DataTable temp = dh.getFieldsDataByCondition("MakeSerial", new string[] { "ms_id", "ms_mac", "ms_bt", "ms_meid", "ms_netcode", "ms_psn",
                                        "ms_imei1","ms_imei2","ms_imei3","ms_othcode1","ms_othcode2","ms_othcode3" },
                "ms_sncode=:SnCode and ms_makecode=:MakeCode ", iSnCode, MakeCode);
            if (temp.Rows.Count > 0)
            {
                oMac = temp.Rows[0]["ms_mac"].ToString();
                oBT = temp.Rows[0]["ms_bt"].ToString();
                oPSN = temp.Rows[0]["ms_psn"].ToString();
                oNetCode = temp.Rows[0]["ms_netcode"].ToString();
                oMEID = temp.Rows[0]["ms_meid"].ToString();
                oIMEI1 = temp.Rows[0]["ms_imei1"].ToString();
                oIMEI2 = temp.Rows[0]["ms_imei2"].ToString();
                oIMEI3 = temp.Rows[0]["ms_imei3"].ToString();
                oCode1 = temp.Rows[0]["ms_othcode1"].ToString();
                oCode2 = temp.Rows[0]["ms_othcode2"].ToString();
                oCode3 = temp.Rows[0]["ms_othcode3"].ToString();
                return true;                
            }
            else
            {
                oErrorMessage = "当前序列号不存在";
                return false;
            }
        }
        /// <summary>
        /// 获取查检批次的详细信息
        /// </summary>
        /// <param name="iCheckNo"></param>
        /// <param name="iOQCStep"></param>
        /// <param name="oErrorMessage"></param>
        /// <returns></returns>
        private static DataTable[] GetBatch(string iCheckNo, string iOQCStep, out string oErrorMessage)
        {
            // Returns two tables whose meaning depends on the step: the first is the batch header
            // or a joined view, the second is detail or check items. Unfilled tables stay empty,
            // and errors are reported only through oErrorMessage while the tables are still
            // returned.
            DataTable Temp1 = new DataTable();
            DataTable Temp2 = new DataTable();
            oErrorMessage = "";
            // The step name is compared after ToUpper, so any letter case is accepted; an unknown
            // step matches no case and returns two empty tables with no message.
            switch (iOQCStep.ToUpper())
            {
                case "OQCSENDCHECK"://送检
                    sql.Clear();
                    // Temp2 counts detail rows per outer box and make for the check number, with
                    // obd_id also in the grouping.
                    sql.Append("select count(1) ob_batchqty,obd_outboxcode,obd_makecode, obd_id from OQCBatchdetail ");
                    sql.Append("where obd_checkno = :CheckNo group by  obd_outboxcode,obd_makecode,obd_id");
                    Temp2 = (DataTable)dh.ExecuteSql(sql.ToString(), "select", iCheckNo);
                    Temp1 = (DataTable)dh.ExecuteSql("select ob_id,ob_status,ob_prodcode,ob_batchqty,ob_source,ob_checkno from OQCBatch where ob_checkno=:CheckNo", "select", iCheckNo);
                    if (Temp1.Rows.Count>0)
                    {
                        // Only batches created by hand (source "新增") and still in ENTERING status
                        // qualify; otherwise the message is set but the plain header in Temp1 is
                        // still returned.
                        if (Temp1.Rows[0]["ob_source"].ToString() == "新增" && Temp1.Rows[0]["ob_status"].ToString() == "ENTERING")
                        {
                            sql.Clear();
                            // Replaces the header with the header joined to its details, one row
                            // per box and make with a detail count in cn.
                            sql.Append("select ob_id,ob_status,ob_prodcode,ob_batchqty,ob_source,ob_checkno,obd_outboxcode,obd_makecode,count(1) cn from OQCBatch left join ");
                            sql.Append("OQCBatchdetail on obd_obid = ob_id  where ob_checkno =:CheckNo group by ob_id,ob_status,ob_prodcode,ob_batchqty,ob_source,ob_checkno,obd_outboxcode,obd_makecode");
                            Temp1 = (DataTable)dh.ExecuteSql(sql.ToString(), "select", iCheckNo);
                        }
                        else
                        {
                            oErrorMessage = "自动生成的抽检批次号不允许在该页面操作,或者该抽检批次号不是在录入状态";
                        }
                        
                    }
                    else
                    {
                        oErrorMessage = "该送检批次不存在";
                    }
                    break;
                case "OQCPLANMAINTAIN"://抽样计划
                    sql.Clear();
                    sql.Append("select ob_prodcode,ob_id,ob_checkno,ob_projectcode, ob_batchqty,ob_source,");
                    sql.Append("ob_remark,ob_status,pr_id,pr_detail,pr_kind,pr_manutype,pr_qualmethod from OQCBatch left join product on ");
                    sql.Append("pr_code=ob_prodcode where ob_checkno=:CheckNo");
                    Temp1 = (DataTable)dh.ExecuteSql(sql.ToString(), "select", iCheckNo);
                    sql.Clear();
                    if (Temp1.Rows.Count > 0)
                    {
                        // Only batches in UNCHECK status get an item list; any other status leaves
                        // Temp2 empty and sets the message.
                        if (Temp1.Rows[0]["ob_status"].ToString() == "UNCHECK")
                        {
                            string pr_currentid = "";
                            // With no project code on the batch, the check method comes from the
                            // product, falling back to its product kind.
                            if (Temp1.Rows[0]["ob_projectcode"].ToString() == "")
                            {
                                string pr_qualmethod = "";
                                if (Temp1.Rows[0]["pr_qualmethod"].ToString() == "")
                                {

                                    string TempCheckMethod = dh.getFieldDataByCondition("product left join productkind on pr_kind=pk_name", "pk_qualmethod", "pr_code=:ProdCode", Temp1.Rows[0]["ob_prodcode"]).ToString();
                                    // Writes the product kind's check method to the console.
                                    Console.WriteLine(TempCheckMethod);
                                    if (TempCheckMethod == "")
                                    {
                                        oErrorMessage = "物料号：" + Temp1.Rows[0]["ob_prodcode"].ToString() + "，请先维护检验方案";
                                    }
                                    else
                                    {
                                        pr_qualmethod = TempCheckMethod;
                                    }

                                }
                                else
                                {
                                    pr_qualmethod = Temp1.Rows[0]["pr_qualmethod"].ToString();
                                }
                                // An empty check method loads the product's project items with
                                // zero oi_id and zero sample quantity as placeholders; otherwise
                                // the items are read from OQCITEMS for the check number and the
                                // batch's project code.
                                if (pr_qualmethod == "")
                                {
                                    pr_currentid = dh.getFieldDataByCondition("QUA_Project", "pr_id", "pr_code = :ProdCode", Temp1.Rows[0]["ob_prodcode"]).ToString();
                                    Temp2 = (DataTable)dh.ExecuteSql("select distinct ci_kind ,ci_id,0 oi_id , 0 oi_sampleqty   from QUA_ProjectDetail left join QUA_CheckItem on pd_ciid=ci_id where pd_prid=:PrID", "select", pr_currentid);
                                }
                                else
                                {

                                    sql.Clear();
                                    sql.Append("select nvl(ci_id,0) ci_id, nvl(max(oi_id),0)oi_id,max(ci_kind),max(oi_sampleqty) from ");
                                    sql.Append("QUA_PROJECT left join QUA_ProjectDetail on pd_prid=pr_id  left join QUA_CheckItem on ");
                                    sql.Append("pd_ciid=ci_id  left join OQCITEMS on oi_projectcode=pr_code and oi_checkkind=ci_kind ");
                                    sql.Append("where oi_checkno=:CheckNo and oi_projectcode=:ProjectCode group by ci_Id ");
                                    Temp2 = (DataTable)dh.ExecuteSql(sql.ToString(), "select", iCheckNo, Temp1.Rows[0]["ob_projectcode"]);
                                }
                            }
                            else
                            {

                                pr_currentid = dh.getFieldDataByCondition("QUA_Project", "pr_id", "pr_code = :ProdCode", Temp1.Rows[0]["ob_prodcode"]).ToString();
                                Temp2 = (DataTable)dh.ExecuteSql("select distinct ci_kind ,ci_id,0 oi_id , 0 oi_sampleqty   from QUA_ProjectDetail left join QUA_CheckItem on pd_ciid=ci_id where pd_prid=:PrID", "select", pr_currentid);
                            }


                        }
                        else
                        {
                            oErrorMessage = "只有待检验的批次才允许维护抽样计划";
                        }
                    }
                    else
                    {
                        oErrorMessage = "该抽检批次不存在";
                    }
                    break;
                case "OQCDATACOLLECTION"://数据采集
                    sql.Clear();
                    sql.Append("select ob_checkno,ob_makecode,ob_prodcode,ob_batchqty,pr_detail,");
                    sql.Append("ob_remark,ob_makecode,ob_status,ob_projectcode from OQCBatch left join product on ");
                    sql.Append("pr_code=ob_prodcode where ob_checkno=:CheckNo");
                    // Loads the batch header with product detail for the collection screen.
                    Temp1 = (DataTable)dh.ExecuteSql(sql.ToString(), "select", iCheckNo);
                    // Rows[0] is read without a count check, so an unknown check number throws
                    // here. Data collection needs a project code and a status of UNCHECK or
                    // CHECKING.
                    if (Temp1.Rows[0]["ob_projectcode"].ToString() == "" || (Temp1.Rows[0]["ob_status"].ToString() != "UNCHECK" && Temp1.Rows[0]["ob_status"].ToString() != "CHECKING"))
                    {
                        oErrorMessage = "状态为未检验或者送检中并且有抽样计划的才能操作";
                    }

                    break;
                case "OQCRESULTDETERMINE"://批次判定

                    sql.Clear();
                    // Recomputes the batch totals from its items: NG is the largest oi_ngqty or 0,
                    // OK is the largest oi_checkqty minus that. Example: items with check 80 and
                    // 80 and NG 2 and 0 give ng 2 and ok 78.
                    sql.Append("update OQCBATCH set (ob_ngqty,ob_okqty)=(select nvl(max(oi_ngqty), 0),max(oi_checkqty)-nvl(max(oi_ngqty) ");
                    sql.Append(",0) from OQCItems where oi_checkno=:CheckNo) where ob_checkno=:ObCheckNo");
                    dh.ExecuteSql(sql.ToString(), "update", iCheckNo, iCheckNo);
                    sql.Clear();
                    // Reads the header back after the update, with the largest item check quantity
                    // as an extra column, so the caller sees the new totals.
                    sql.Append("select ob_id,ob_status,ob_prodcode,(select  max(oi_checkqty) oi_checkqty from OQCItems where oi_checkno=:CheckNo),");
                    sql.Append("ob_batchqty,ob_okqty,ob_ngqty,ob_maxngacceptqty,ob_source,ob_checkno,ob_result from OQCBatch where ob_checkno=:ObCheckNo");
                    Temp1 = (DataTable)dh.ExecuteSql(sql.ToString(), "select", iCheckNo, iCheckNo);
                    if (Temp1.Rows.Count == 0)
                    {
                        oErrorMessage = "该抽检批次不存在";
                    }
                    break;
            }
            return new DataTable[] { Temp1, Temp2 };
        }
        /// <summary>
        /// 插入制造单工序详细数据
        /// </summary>
        /// <param name="iSnCode">序列号</param>
        /// <param name="iMakeCode">制造单号</param>
        /// <param name="result">结果</param>
        /// <param name="iUserName">操作员</param>
        public static void InsertMakeProcess(string iSnCode, string iMakeCode,string result, string iUserName)
        {
            // Writes one MakeProcess row for the serial at its current ms_stepcode, found by
            // joining makeserial to the routing on that step. Callers must set ms_stepcode before
            // calling, as UpdateMakeMessage and SetTestNGDetail do, or the log names the previous
            // step.
            sql.Clear();
            sql.Append("insert into MakeProcess(mp_id,mp_makecode,mp_maid, mp_mscode,mp_sncode,mp_stepcode,mp_stepname,");
            sql.Append("mp_craftcode,mp_craftname,mp_kind,mp_result,mp_indate,mp_inman,mp_wccode,mp_linecode,mp_sourcecode) ");
            sql.Append("select MakeProcess_seq.nextval, ma_code,ma_id,ms_code,ms_sncode,mcd_stepcode,mcd_stepname,");
            sql.Append("ma_craftcode,ma_craftname,ma_kind,:Result,sysdate,:UserName,ma_wccode,ma_linecode,''");
            sql.Append("from make left join makecraftdetail on mcd_macode=ma_code left join makeserial on ms_makecode=ma_code and ms_stepcode=mcd_stepcode ");
            sql.Append("where ms_sncode=:SnCode and ma_code=:MakeCode");
            // Arguments follow placeholder order: result, operator, serial, make. mp_sourcecode is
            // written as an empty literal.
            dh.ExecuteSql(sql.ToString(), "insert", result, iUserName, iSnCode, iMakeCode);
            sql.Clear();
        }
        /// <summary>
        /// 向消息日志库插入消息
        /// </summary>
        /// <param name="inMan">输入人</param>
        /// <param name="Content">内容</param>
        /// <param name="Result">结果</param>
        /// <param name="Search">查询语句</param>
        public static void InsertMessageLog(string inMan, string Content, string Result, string Search,string Code)
        {

            // Appends one messagelog row stamped with the database date; the Search text is stored
            // as given.
            sql.Clear();
            sql.Append("insert into messagelog (ml_id,ml_date,ml_man,ml_content,ml_result,ml_search,code) ");
            sql.Append("values (messagelog_seq.nextval,sysdate,:Man,:Content,:Result,:Search,:Code)");
            dh.ExecuteSql(sql.ToString(), "insert", inMan, Content, Result, Search, Code);

        }
        /// <summary>
        /// 设置地址列表信息
        /// </summary>
        /// <param name="iSnCode"></param>
        /// <param name="iMac"></param>
        /// <param name="iBT"></param>
        /// <param name="iCode1"></param>
        /// <param name="iCode2"></param>
        /// <param name="iCode3"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        public static bool SetAddressInfo(string iSnCode, string iMac, string iBT, string iCode1, string iCode2, string iCode3, out string oErrMessage)
        {
            // Uses a local DataHelper that hides the shared field and is disposed before
            // returning.
            DataHelper dh = new DataHelper();
            oErrMessage = "";
            // Prints the row count of Make to the console before the update.
            Console.WriteLine(dh.getRowCount("Make"));
            // Updates every makeserial row with this serial, whatever its make. The method returns
            // true in every case.
            string strsql = "update MakeSerial set ms_mac=:iMac ,ms_bt=:iBT ,ms_othcode1=:iCode1,ms_othcode2=:iCode2,ms_othcode3=:iCode3 where ms_sncode=:iSnCode";
            dh.ExecuteSql(strsql, "update", new object[] { iMac, iBT, iCode1, iCode2, iCode3, iSnCode });
            dh.Dispose();
            return true;
        }
        /// <summary>
        /// 插入测试采集的明细数据
        /// </summary>
        /// <param name="iSNCode"></param>
        /// <param name="iMakeCode"></param>
        /// <param name="iClass"></param>
        /// <param name="iSubClass1"></param>
        /// <param name="iSubClass2"></param>
        /// <param name="iSubClass3"></param>
        /// <param name="iMaxValue"></param>
        /// <param name="iMinValue"></param>
        /// <param name="iActualValue"></param>
        /// <param name="iValue1"></param>
        /// <param name="iValue2"></param>
        /// <param name="iValue3"></param>
        /// <param name="iTestResult"></param>
        /// <param name="iSourceCode"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        public static bool SetTestDetail(string iSNCode, string iMakeCode, string iClass, string iSubClass1, string iSubClass2, string iSubClass3, string iMaxValue, string iMinValue, string iActualValue, string iValue1, string iValue2, string iValue3, string iTestResult,string iSourceCode ,out string oErrMessage)
        {
            // Writes one STEPTESTDETAIL row per call; iSourceCode fills :std_record, stored in
            // STD_RESCODE, and the method always returns true.
            oErrMessage = "";

            sql.Clear();
            sql.Append("Insert into STEPTESTDETAIL (STD_ID,STD_SN,STD_MAKECODE,STD_CLASS,STD_SUBCLASS1,STD_SUBCLASS2,");
            sql.Append("STD_SUBCLASS3,STD_MAXVALUE,STD_MINVALUE,STD_ACTUALVALUE,STD_VALUE1,STD_VALUE2,STD_VALUE3,STD_TESTRESULT,");
            sql.Append("STD_DATE,STD_RESCODE) values (STEPTESTDETAIL_SEQ.nextval,:std_sn,:std_makecode,");
            sql.Append(":std_class,:std_subclass1,:std_subclass2,:std_subclass3,:std_maxvalue,:std_minvalue,:std_actualvalue,:std_value1,");
            sql.Append(":std_value2,:std_value3,:std_testresult,sysdate,:std_record)");
            dh.ExecuteSql(sql.ToString (), "select", new object[] { iSNCode, iMakeCode, iClass, iSubClass1, iSubClass2, iSubClass3, iMaxValue, iMinValue, iActualValue, iValue1, iValue2, iValue3, iTestResult, iSourceCode });


            
            return true;
        }
        /// <summary>
        /// 设置序列号的IMEI或者net地址信息
        /// </summary>
        /// <param name="iSnCode">序列号信息</param>
        /// <param name="iMakeCode">制造单号</param>
        /// <param name="iIMEI1">IMEI1地址</param>
        /// <param name="iIMEI2">IMEI2地址</param>
        /// <param name="iIMEI3">IMEI3地址</param>
        /// <param name="iMEID">MEID地址</param>
        /// <param name="iNetCode">Net地址</param>
        /// <param name="iPSN">PSN地址</param>
        /// <param name="iMac">Mac地址</param>
        /// <param name="iBT">BT地址</param>
        /// <param name="iCode1">系统扩展1地址</param>
        /// <param name="iCode2">系统扩展2地址</param>
        /// <param name="iCode3">系统扩展3地址</param>
        /// <param name="oErrorMessage">错误信息</param>
        /// <returns></returns>
        public static bool SetIMEIInfo(string iSnCode, string iMakeCode, string iIMEI1, string iIMEI2, string iIMEI3, string iMEID, string iNetCode, string iPSN, string iMac, string iBT, string iCode1, string iCode2, string iCode3, out string oErrorMessage)
        {
            // Overwrites all eleven address fields on every makeserial row with this serial; the
            // make code does not narrow the update, and the method always returns true.
            oErrorMessage = "";
            dh.UpdateByCondition("MakeSerial", "ms_mac=:Mac,ms_bt=:BT,ms_imei1=:IMEI1,ms_imei2=:IMEI2,ms_imei3=:IMEI3,ms_meid=:MEID,ms_netcode=:NetCode,ms_psn=:PSN,ms_othcode1=:Code1,ms_othcode2=:Code2,ms_othcode3=:Code3",
                "ms_sncode=:SnCode", iMac, iBT, iIMEI1, iIMEI2, iIMEI3, iMEID, iNetCode, iPSN, iCode1, iCode2, iCode3, iSnCode);
            
            return true;

        }
        /// <summary>
        /// 设置测试工序不良的明细数据
        /// </summary>
        /// <param name="iSnCode">序列号</param>
        /// <param name="iMakeCode">制造单号</param>
        /// <param name="iUserName">操作员</param>
        /// <param name="iSourceCode">岗位资源编号</param>
        /// <param name="iResult">不良理由</param>
        /// <param name="iBadCode">不良代码[]</param>
        /// <param name="iBadRemark">不良备注[]</param>
        /// <param name="oErrorMessage">错误信息</param>
        /// <returns></returns>
        public static bool SetTestNGDetail(string iSnCode, string iMakeCode, string iUserName, string iSourceCode, string iResult, string[] iBadCode, string[] iBadRemark, out string oErrorMessage)
        {
            // Records defects for a serial failing a test, sends it to the step's rework step with
            // status 3, counts the pass at the step, logs it and runs slot consumption.
            oErrorMessage = "";
            string stepCode = "";
            string stepName = "";

            // Empty or null reasons become the default failure text stored in MakeProcess.
            if (iResult == ""||iResult==null)
            {
                iResult = "检查未通过";
            }
            // The station decides the step that every defect row and counter update below uses.
            GetStepCodeAndNameBySource(iSourceCode, ref stepCode, ref stepName);
            sql.Clear();
            // The statement runs once per defect code. The first inner array lists the placeholder
            // names, and each later array holds one column's values; iBadRemark must be as long as
            // iBadCode. Example: three defect codes insert three makebad rows with the same
            // operator, step and serial.
            sql.Append("insert into makebad(mb_id,mb_makecode,mb_mscode,mb_sncode,mb_inman,");
            sql.Append("mb_indate,mb_stepcode,mb_sourcecode,mb_badcode,mb_badtable,mb_soncode,mb_status,mb_badremark)");
            sql.Append("select makebad_seq.nextval,ma_code,ms_code,ms_sncode,:mb_inman,sysdate,:mb_stepcode,ms_sourcecode,:bc_code,'',");
            sql.Append("sp_soncode,'0',:bc_remark from make left join makeSerial on ms_makecode=ma_code left join stepProduct on ");
            sql.Append("sp_mothercode=ma_prodcode and sp_stepcode=ms_nextstepcode where ms_sncode=:ms_sncode");
            dh.BatchInsert(sql.ToString(), new object[][]{ new string[] {"mb_inman","mb_stepcode","bc_code","bc_remark","ms_sncode"},Enumerable.Repeat(iUserName, iBadCode.Length).ToArray(),
                Enumerable.Repeat(stepCode, iBadCode.Length).ToArray(),iBadCode,iBadRemark,Enumerable.Repeat(iSnCode, iBadCode.Length).ToArray() });         
            //更新序列号状态
            string TempField = dh.getFieldDataByCondition("step", "st_rstepcode", "st_code=:StepCode", stepCode).ToString();
            // Status 3 marks the serial as failed, and the next step becomes the st_rstepcode of
            // the current step as read from the step table.
            sql.Clear();
            sql.Append("update makeserial set ms_status = 3,ms_nextstepcode =:NextStep, ");
            sql.Append("ms_stepcode =:StepCode where ms_sncode =:SnCode and ms_makecode =:MakeCode");
            dh.ExecuteSql(sql.ToString(), "update", TempField, stepCode, iSnCode, iMakeCode);
            //更新制造单的不良数
            dh.UpdateByCondition("makecraftdetail", "mcd_inqty=mcd_inqty+1,mcd_outqty = mcd_outqty + 1", "mcd_macode=:MakeCode and mcd_stepcode=:StepCode", iMakeCode, stepCode);
            //更新序列号的已完成工序
            dh.UpdateByCondition("makeserial", "ms_paststep = ms_paststep ||','||:StepCode", "ms_sncode=:SnCode", stepCode, iSnCode);
            // The ms_status<>3 filter skips the rows just set to 3 for this serial and make, so
            // this update reaches only rows of the same serial under other make codes.
            sql.Clear();
            sql.Append("Update makeserial set ms_nextstepcode=(select mcd_nextstepcode from  ");
            sql.Append("makeCraftdetail  where mcd_macode =:MakeCode and mcd_stepcode =:StepCode),");
            sql.Append("ms_status = 1,ms_stepcode =:MsStepCode where ms_sncode =:SnCode and ms_status<>3");
            // Arguments follow placeholder order: make, step for the subquery, step for
            // ms_stepcode, serial.
            dh.ExecuteSql(sql.ToString(), "update", iMakeCode, stepCode, stepCode, iSnCode);
            // Logged after ms_stepcode was set to the station step, so the MakeProcess row records
            // the failing step.
            InsertMakeProcess(iSnCode, iMakeCode, iResult, iUserName);
            //更新表单的完成状态
            SetCollectionFinish(iSnCode, iMakeCode, iUserName, iSourceCode, out oErrorMessage);
            // Returns true even when SetCollectionFinish sets an error message.
            return true;
        }
        /// <summary>
        /// 更新采集状态
        /// </summary>
        /// <param name="iSnCode"></param>
        /// <param name="iMakeCode"></param>
        /// <param name="iUserName"></param>
        /// <param name="iSourceCode"></param>
        /// <param name="oErrorMessage"></param>
        /// <returns></returns>
        public static bool SetCollectionFinish(string iSnCode, string iMakeCode, string iUserName, string iSourceCode, out string oErrorMessage)
        {
            // Consumes SMT slot quantities for the serial's make and line when the craft step has
            // cd_ifreduce -1, and records the reduction; other values leave slots alone.
            string stepCode = "";
            string stepName = "";
            string lineCode = "";
            oErrorMessage = "";
            GetStepCodeAndNameAndLineBySource(iSourceCode, ref stepCode, ref stepName, ref lineCode);
            // Fails only when both the step code and the step name are empty for the resource.
            if (stepCode == "" && stepName == "")
            {
                oErrorMessage = "当前岗位资源找不到对应工序，请先进行维护";
                return false;
            }
            else
            {

                // Reads cd_ifreduce for the craft of the serial's make at the station step, with
                // NULL read as 0.
                sql.Clear();
                sql.Append("select nvl(cd_ifreduce,0) cd_ifreduce  from craft left join ");
                sql.Append("craftdetail on cd_crid=cr_id where cr_code=(select ma_craftcode  from makeserial left join make on ma_code = ms_makecode ");
                sql.Append("where ms_sncode = :SnCode) and cd_stepcode=:StepCode");
                DataTable temp = (DataTable)dh.ExecuteSql(sql.ToString(), "select", iSnCode, stepCode);
                sql.Clear();
                // Rows[0] throws when the craft has no detail at that step.
                string ReduceIf = temp.Rows[0][0].ToString();

                // Only -1 triggers consumption; 0 and any other value skip straight to the true
                // return.
                if (ReduceIf == "-1")
                {
                    sql.Clear();
                    // One row per active location and table, with status 0, some quantity left and
                    // no invalid time, each carrying the largest base quantity there.
                    sql.Append("select msl_location,msl_table, max(msl_baseqty) baseqty from makesmtlocation where msl_makecode=:MakeCode and ");
                    sql.Append("msl_linecode=:LineCode and msl_status=0 and msl_remainqty>0 and msl_invalidtime is null group by msl_location,msl_table");
                    temp = (DataTable)dh.ExecuteSql(sql.ToString(), "select", iMakeCode, lineCode);
                    for (int i = 0; i < temp.Rows.Count; i++)
                    {
                        // Fetches up to two active slots for the make and line. This query has no
                        // location filter, so every outer pass reads the slots as they stand after
                        // the earlier updates.
                        sql.Clear();
                        sql.Append("select msl_id,msl_remainqty from makesmtlocation where msl_makecode=:MakeCode and msl_linecode=:LineCode ");
                        sql.Append("and msl_status=0 and msl_remainqty>0 and msl_invalidtime is null and rownum<3 order by msl_id asc ");
                        DataTable temp2 = (DataTable)dh.ExecuteSql(sql.ToString(), "select", iMakeCode, lineCode);
                        for (int j = 0; j < temp2.Rows.Count; j++)
                        {
                            double val = Convert.ToDouble(temp.Rows[i]["baseqty"]);
                            double RemainQty = Convert.ToDouble(temp2.Rows[j]["msl_remainqty"]);
                            string msl_id = temp2.Rows[j]["msl_id"].ToString();
                            // Example: with base quantity 2, a slot holding 1 is emptied, stamped
                            // invalid and given status -1; a slot holding 5 loses msl_baseqty and
                            // gets its effective time set.
                            if (val > 0)//RemainQty>val剩余数量大于消耗数，RemainQty==val剩余数等第消耗数,RemainQty小于val剩余数小于消耗数
                            {
                                if (RemainQty <= val)//判断消耗数，剩余数等于消耗数
                                {
                                    sql.Clear();
                                    sql.Append("update makesmtlocation set msl_remainqty=0,msl_invalidtime =sysdate, msl_validtime =(case when msl_validtime ");
                                    // The slot id is pasted into the text rather than bound; it
                                    // comes from the query above.
                                    sql.Append("is null then sysdate else  msl_validtime end),msl_status=-1 where msl_id=" + msl_id);
                                    dh.ExecuteSql(sql.ToString(), "update");
                                    val -= RemainQty;
                                }
                                else
                                {
                                    sql.Clear();
                                    sql.Append("update makesmtlocation set msl_remainqty=msl_remainqty-NVL(msl_baseqty,0),msl_efftime=(case when ");
                                    sql.Append("msl_validtime is null then sysdate else msl_validtime end) where msl_id=" + msl_id);
                                    dh.ExecuteSql(sql.ToString(), "update");
                                    val = 0.0;
                                }
                            }
                            else
                            {

                                // A base quantity of zero or less only stamps the slot's effective
                                // time.
                                dh.ExecuteSql("update makesmtlocation set msl_efftime=sysdate where msl_id=" + msl_id, "update");
                            }
                        }
                    }
                    // One ReduceStepRecord row per consuming call; the make fills both :MakeCode
                    // and :MaCode.
                    sql.Clear();
                    sql.Append("insert into ReduceStepRecord (rsd_id,rsd_macode,rsd_maprodcode,rsd_table,rsd_sncode,rsd_linecode,rsd_sourcecode) select ");
                    sql.Append("ReduceStepRecord_SEQ.nextval,:MakeCode,ma_prodcode,'',:SnCode,:LineCode,:SourceCode ");
                    sql.Append("from make where ma_code=:MaCode");
                    dh.ExecuteSql(sql.ToString(),"insert", iMakeCode, iSnCode, lineCode, iSourceCode, iMakeCode);
                }
            }
            // True is returned whether or not slots were consumed.
            return true;
        }
        /// <summary>
        /// 插入上料明细与上料成功后相关代码的更新
        /// </summary>
        /// <param name="iSnCode">序列号</param>
        /// <param name="iMakeCode">制造单号</param>
        /// <param name="iBarcode">条码编号</param>
        /// <param name="iSonCode">子阶料物料代码</param>
        /// <param name="iSourceCode">岗位资源编号</param>
        /// <param name="iUserName">操作员</param>
        /// <param name="oErrorMessage">错误信息</param>
        /// <returns></returns>
        public static bool SetMaterialUp(string iSnCode, string iMakeCode, string iBarcode, string iSonCode, string iSourceCode, string iUserName,string iSonID,string iType, out string oErrorMessage)
        {
            // Records a material barcode loaded onto a serial at the station step, then advances
            // the serial through UpdateMakeMessage with the load-success text.
            oErrorMessage = "";
            string stepCode = "";
            string stepName = "";

            // The barcode's remaining quantity becomes cm_inqty in batch mode; single mode stores
            // 1 instead.
            string Remain = dh.getFieldDataByCondition("barcode", "bar_remain", "bar_code=:Barcode", iBarcode).ToString();
            GetStepCodeAndNameBySource(iSourceCode, ref stepCode, ref stepName);            
            // The same barcode and child part on the same serial is refused, so a repeat scan
            // returns false before inserting.
            DataTable temp = (DataTable)dh.ExecuteSql("select cm_id from craftmaterial  where cm_sncode=:SnCode and cm_barcode=:Barcode and cm_soncode=:SonCode", "select", iSnCode, iBarcode, iSonCode);
            if (temp.Rows.Count > 0)
            {
                oErrorMessage = "条码已经上料";
                return false;
            }
            else
            {
                // The type is compared after ToUpper, so "batch" and "Batch" both work; a null
                // type throws NullReferenceException.
                if (iType.ToUpper() == "BATCH")
                {
                    sql.Clear();
                    sql.Append("insert into Craftmaterial (cm_id,cm_makecode,cm_maid,cm_maprodcode, cm_soncode,cm_mscode");
                    sql.Append(",cm_sncode,cm_stepcode,cm_stepname, cm_craftcode, cm_craftname, cm_barcode, cm_inqty,");
                    sql.Append("cm_indate,cm_inman,cm_linecode,cm_wccode,cm_sourcecode,cm_spid,cm_mccode) select Craftmaterial_seq.nextval,");
                    sql.Append("ma_code,ma_id,ma_prodcode,:SonCode,ms_code,ms_sncode,mcd_stepcode,:StepName,ma_craftcode, ma_craftname,");
                    sql.Append(":Barcode,:Remain,sysdate,:UserName,ma_linecode,ma_wccode,:SourceCode,sp_id,mcd_mccode from make left join makeserial ");
                    sql.Append("on ms_makecode=ma_code left join makecraftdetail on mcd_macode=ma_code and mcd_stepcode=:StepCode left join stepProduct ");
                    // The stepProduct row is chosen by the serial's next step and must have sp_id
                    // equal to iSonID; if nothing matches, no row is inserted but the serial is
                    // still advanced below.
                    sql.Append("on sp_mothercode=ma_prodcode and  sp_stepcode=ms_nextstepcode where ms_sncode=:SnCode and sp_id=:SonID");
                    dh.ExecuteSql(sql.ToString(), "insert", iSonCode, stepName, iBarcode, Remain, iUserName, stepCode, stepCode, iSnCode, iSonID);
                    // The result of UpdateMakeMessage decides this method's result and message.
                    if (UpdateMakeMessage(iSnCode,iMakeCode, iSourceCode, iUserName, "上料成功", out oErrorMessage))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if(iType.ToUpper() == "SINGLE")
                {
                    sql.Clear();
                    sql.Append("insert into Craftmaterial (cm_id ,cm_makecode,cm_maid,cm_maprodcode, cm_soncode, cm_mscode, cm_sncode, cm_stepcode, cm_stepname,");
                    sql.Append("cm_craftcode,cm_craftname,cm_barcode,cm_inqty,cm_indate,cm_inman,cm_linecode,cm_wccode,cm_sourcecode,cm_spid,cm_mccode)");
                    sql.Append("select Craftmaterial_seq.nextval, ma_code, ma_id, ma_prodcode, sp_soncode,ms_code,ms_sncode,mcd_stepcode,");
                    sql.Append("mcd_stepname,ma_craftcode,ma_craftname,:Barcode,1,sysdate,:UserName,ma_linecode,ma_wccode,");
                    sql.Append(":SourceCode,:SonID,mcd_mccode from make left join makecraftdetail on mcd_macode=ma_code  left join stepproduct on sp_stepcode=mcd_stepcode ");
                    sql.Append("and sp_craftcode=ma_craftcode and sp_mothercode = ma_prodcode left join makeserial on ms_makecode=ma_code ");
                    // iSonID fills both :SonID, stored as cm_spid, and :SpID in the filter, so the
                    // stored id is the one matched.
                    sql.Append("where ma_code=:MakeCode and sp_id=:SpID and mcd_stepcode = :StepCode and ms_sncode=:SnCode");
                    dh.ExecuteSql(sql.ToString(), "insert", iBarcode, iUserName, iSourceCode, iSonID, iMakeCode, iSonID, stepCode, iSnCode);
                    if (UpdateMakeMessage(iSnCode, iMakeCode, iSourceCode, iUserName, "上料成功", out oErrorMessage))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // Any type other than single or batch is refused with nothing written.
                    oErrorMessage = "类型必须是single或者batch";
                    return false;
                }
                
            }
        }
        /// <summary>
        /// 设置上料采集下料
        /// </summary>
        /// <param name="iSnCode">序列号</param>
        /// <param name="iBarCode">条码编号</param>
        /// <param name="iCurrentStep">当前工序编号</param>
        /// <param name="iUserName">操作员</param>
        /// <param name="oErrorMessage">错误信息</param>
        /// <returns></returns>
        public static bool SetMaterialDown(string iSnCode, string iBarCode, string iCurrentStep, string iUserName, out string oErrorMessage)
        {

            // Unloads a material barcode from a serial, logs it and lowers the step counters once
            // the serial has no loaded material left at that step.
            oErrorMessage = "";
            string MakeCode = "";

            // The barcode is first looked up as a serial. Every branch inside the block below sets
            // a message, so a barcode that is itself a serial in makeserial always ends with
            // false.
            DataTable temp = (DataTable)dh.ExecuteSql("select  ms_status,ms_stepcode,ms_nextstepcode  from  makeserial  where  ms_sncode=:Barcode", "select", iBarCode);
            if (temp.Rows.Count > 0)
            {
                string status = temp.Rows[0]["ms_status"].ToString();
                string stepcode = temp.Rows[0]["ms_stepcode"].ToString();
                string nextstepcode = temp.Rows[0]["ms_nextstepcode"].ToString();
                // Status 1 or 0 needs ms_stepcode equal to the current step, and status 2 needs
                // ms_nextstepcode equal to it; a match falls to the else that reports on the
                // serial's material.
                if ((status == "1") && (stepcode != iCurrentStep))
                {
                    oErrorMessage = "当前工序不是" + iCurrentStep + "\n";
                }
                else if ((status == "0" && (stepcode != iCurrentStep)))
                {
                    oErrorMessage = "当前工序不是" + iCurrentStep;
                }
                else if (status == "2" && nextstepcode != iCurrentStep)
                {
                    oErrorMessage = "该序列号已经包装";

                }
                else
                {
                    temp = (DataTable)dh.ExecuteSql("select * from craftmaterial where cm_sncode=:SnCode", "select", iSnCode);
                    if (temp.Rows.Count > 0)
                    {

                        oErrorMessage = "请采集需要下料的序列号";
                    }
                    else
                    {
                        oErrorMessage = "该序列号未上料，无需下料";

                    }
                }

            }
            // An empty message here means the barcode was not found as a serial, which is the path
            // for a material barcode.
            if (oErrorMessage == "")
            {
                // Finds the load record of this barcode on the serial, matched through make and
                // serial.
                temp = (DataTable)dh.ExecuteSql("select cm_id,cm_stepcode,ms_makecode,cm_mccode from craftmaterial left join makeserial on cm_makecode=ms_makecode and cm_sncode=ms_sncode where ms_sncode=:SnCode and cm_barcode=:Barcode", "select", iSnCode, iBarCode);
                if (temp.Rows.Count > 0)
                {
                    string cm_id = temp.Rows[0]["cm_id"].ToString();
                    MakeCode = temp.Rows[0]["ms_makecode"].ToString();
                    string cm_stepcode = temp.Rows[0]["cm_stepcode"].ToString();
                    string cm_mccode= temp.Rows[0]["cm_mccode"].ToString();
                    // The row id is pasted into the delete text; it comes from the query above.
                    dh.ExecuteSql("delete from Craftmaterial where cm_id=" + cm_id, "delete");
                    InsertMakeProcess(iSnCode, MakeCode, "下料成功", iUserName);
                    // Counts the serial's remaining loads for the same mccode and step; the
                    // counters are lowered only when the last one is removed.
                    int count = dh.getRowCount("craftMaterial", "cm_mccode=:McCode and cm_stepcode=:StepCode and cm_sncode=:SnCode", cm_mccode, cm_stepcode, iSnCode);
                    if (count == 0)
                    {
                        dh.UpdateByCondition("makecraftdetail ", "mcd_inqty=mcd_inqty-1,mcd_outqty=mcd_outqty-1,mcd_okqty = mcd_okqty - 1", "mcd_mccode=:McCode and mcd_stepcode=:StepCode", cm_mccode, cm_stepcode);
                    }
                }
                // Returns true even when no load record matched.
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 更新制造单，序列号，制造过程中的各个代码
        /// </summary>
        /// <param name="iSnCode">序列号</param>
        /// <param name="iMakeCode">制造单号</param>
        /// <param name="iSourceCode">岗位资源号</param>
        /// <param name="iUserName">操作员</param>
        /// <param name="iResult">进站结果</param>
        /// <param name="oErrorMessage">错误信息</param>
        public static bool UpdateMakeMessage(string iSnCode,string iMakeCode,string iSourceCode,string iUserName,string iResult,out string oErrorMessage)
        {
            // Advances the serial past the station step: optionally consumes station stock, raises
            // the step counters, appends the step to ms_paststep, sets the next step, logs the
            // pass, marks completion at the last step and runs SMT consumption.
            oErrorMessage = "";
            string stepCode = "";
            string stepName = "";
            string LineCode = "";
            // Empty or null results are logged as the default pass text.
            if (iResult == ""||iResult ==null)
            {
                iResult = "测试合格";
            }
            GetStepCodeAndNameAndLineBySource(iSourceCode, ref stepCode, ref stepName, ref LineCode);
            // Any value other than "0" enables the stock check, including an empty result when the
            // craft step is missing.
            string IfInput = dh.getFieldDataByCondition("make left join craft on cr_code=ma_craftcode left join craftdetail on cd_crid=cr_id", "cd_ifinput", "ma_code=:MakeCode and cd_stepcode=:StepCode", iMakeCode, stepCode).ToString();
            // The BatchNumber setting chooses between refusing on shortage (any value but "0") and
            // consuming stock ("0").
            string MaBatchNumber = dh.GetConfig("BatchNumber","MESSetting").ToString();
            if (IfInput != "0")
            {
                sql.Clear();
                // Counts products at this make, step and line whose total remaining stock is below
                // their base quantity; cn is that count and code lists them.
                sql.Append("select wm_concat(mss_prodcode) code,count(1) cn from (select sum(nvl(mss_remain,0))remain,mss_prodcode,max(mss_baseqty) mss_baseqty ");
                sql.Append("from makesourcestock where mss_makecode=:MakeCode and mss_stepcode=:StepCode ");
                sql.Append("and mss_linecode=:LineCode group by mss_prodcode)T where T.remain<mss_baseqty and rownum<20");
                DataTable SourceCheck = (DataTable)dh.ExecuteSql(sql.ToString(), "select", iMakeCode, stepCode, LineCode);
                if (MaBatchNumber != "0")
                {
                    // A shortage returns false before any counter or serial field is changed.
                    if (SourceCheck.Rows[0]["cn"].ToString() != "0")
                    {
                        oErrorMessage = "批次物料：" + iSnCode + "，岗位备料不足";
                        return false;
                    }
                }
                else if (MaBatchNumber=="0" || SourceCheck.Rows.Count == 0)
                {
                    sql.Clear();
                    sql.Append("select mss_prodcode , max(mss_baseqty) baseqty from makesourcestock ");
                    sql.Append("where mss_makecode=:MakeCode and mss_stepcode=:StepCode  and mss_linecode=:LineCode group by mss_prodcode");
                    DataTable prodCode = (DataTable)dh.ExecuteSql(sql.ToString(), "select", iMakeCode, stepCode, LineCode);
                    for (int a = 0; a < prodCode.Rows.Count; a++)
                    {
                        string prod = prodCode.Rows[a]["mss_prodcode"].ToString();
                        // int.Parse throws on an empty or non-integer base quantity.
                        int tempbase = int.Parse(prodCode.Rows[a]["baseqty"].ToString());
                        sql.Clear();
                        sql.Append("select mss_remain,mss_useqty,mss_id ,mss_barcode from makesourcestock where mss_makecode=:MakeCode and ");
                        sql.Append("mss_stepcode=:StepCode and mss_prodcode=:ProdCode  and mss_linecode=:LineCode  and mss_remain >0 order by mss_id  asc");
                        DataTable ss = (DataTable)dh.ExecuteSql(sql.ToString(), "select", iMakeCode, stepCode, prod, LineCode);

                        // Consumes the base quantity from the oldest slots first. Example: base 5
                        // with slots holding 3 and 4: the first goes to 0 and base drops to 2, the
                        // second drops to 2 and base becomes 0, later slots are untouched.
                        for (int i = 0; i < ss.Rows.Count; i++)
                        {
                            int tempRemain = int.Parse(ss.Rows[i]["mss_remain"].ToString());
                            int useqty = int.Parse(ss.Rows[i]["mss_useqty"].ToString());
                            string tempid = ss.Rows[i]["mss_id"].ToString();
                            if (tempbase > 0)
                            {
                                if (tempbase > tempRemain)
                                {

                                    sql.Clear();
                                    // Moves the whole remainder of the slot into mss_useqty and
                                    // sets remain to 0.
                                    sql.Append("update makesourcestock set mss_useqty=nvl(mss_useqty,0)+mss_remain,mss_remain = 0 where mss_id='" + tempid + "' ");
                                    dh.ExecuteSql(sql.ToString(), "update");
                                    tempbase -= tempRemain;
                                }
                                else if (tempRemain >= tempbase)
                                {

                                    // Takes only the remaining base quantity from this slot;
                                    // mss_useqty is not changed on this path.
                                    dh.ExecuteSql("update makesourcestock set mss_remain = mss_remain-" + tempbase + " where mss_id =" + tempid, "select");
                                    tempbase = 0;
                                }
                            }
                        }
                    }
                }
            }
            // One pass counts as in, out and OK at the step.
            dh.UpdateByCondition("makecraftdetail ", "mcd_inqty=mcd_inqty+1,mcd_outqty = mcd_outqty + 1,mcd_okqty = mcd_okqty + 1", "mcd_macode=:MakeCode and mcd_stepcode=:StepCode", iMakeCode, stepCode);
            dh.UpdateByCondition("makeserial", "ms_paststep = ms_paststep || ','||:StepCode", "ms_sncode=:SnCode", stepCode, iSnCode);
            // The next step comes from the routing row of the station step; status becomes 1 and
            // ms_stepcode becomes the station step, on every row of the serial.
            dh.UpdateByCondition("makeserial", "ms_nextstepcode=(select mcd_nextstepcode from makeCraftdetail  where mcd_macode =:MakeCode and mcd_stepcode =:StepCode),ms_status = 1,ms_stepcode =:MsStepCode", "ms_sncode=:SnCode", iMakeCode, stepCode, stepCode, iSnCode);               
            // Logged after ms_stepcode is set, so the MakeProcess row names the station step.
            InsertMakeProcess(iSnCode, iMakeCode, iResult, iUserName);
            //判定当前序列号是否走完所有工序更改序列号状态
            object TempObj = dh.getFieldDataByCondition("makecraftdetail", "mcd_nextstepcode", "mcd_macode=:MakeCode and mcd_stepcode=:StepCode", iMakeCode, stepCode);
            // No next step in the routing means the serial has finished: status 2 and one more
            // made unit on the make.
            if (TempObj == null || TempObj.ToString() == "")
            {
                dh.UpdateByCondition("makeserial", "ms_status=2", "ms_sncode=:SnCode", iSnCode);
                dh.UpdateByCondition("make", "ma_madeqty=ma_madeqty+1", "ma_code=:MakeCode", iMakeCode);
            }
            // Its result is ignored; the method returns true even if SetCollectionFinish set an
            // error message.
            SetCollectionFinish(iSnCode, iMakeCode, iUserName, iSourceCode, out oErrorMessage);    
            return true;
        }
        /// <summary>
        /// 获取岗位的工序代码、工序名称和线别
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="StepCode"></param>
        /// <param name="StepName"></param>
        /// <param name="LineCode"></param>
        private static void GetStepCodeAndNameAndLineBySource(string Source, ref string StepCode, ref string StepName, ref string LineCode)
        {
            // Rows[0] throws when the resource code has no source row.
            DataTable temp = dh.getFieldsDataByCondition("source", new string[] { "sc_stepcode", "sc_stepname","sc_linecode" }, "sc_code=:Source", Source);
            StepCode = temp.Rows[0]["sc_stepcode"].ToString();
            StepName = temp.Rows[0]["sc_stepname"].ToString();
            LineCode = temp.Rows[0]["sc_linecode"].ToString();
        }
        /// <summary>
        /// 获取岗位的工序代码和工序名称
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="StepCode"></param>
        /// <param name="StepName"></param>
        private static void GetStepCodeAndNameBySource(string Source, ref string StepCode, ref string StepName)
        {
            // Reads the line code too but returns only step code and name; an unknown resource
            // throws on Rows[0].
            DataTable temp = dh.getFieldsDataByCondition("source", new string[] { "sc_stepcode", "sc_stepname","sc_linecode" }, "sc_code=:Source", Source);
            StepCode = temp.Rows[0]["sc_stepcode"].ToString();
            StepName = temp.Rows[0]["sc_stepname"].ToString();
        }
        /// <summary>
        /// 获取岗位资源的工序代码
        /// </summary>
        /// <param name="Source"></param>
        /// <returns></returns>
        private static string GetStepCodeBySource(string Source)
        {            
            // A single-column lookup of the station's step code.
            return dh.getFieldDataByCondition("source", "sc_stepcode", "sc_code=:Source", Source).ToString();
        }
        /// <summary>
        /// 将传入的数字补位至制定长度
        /// </summary>
        /// <param name="length"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        private static string lpad(int length, string number)
        {
            // Pads with leading zeros up to the length, then keeps the rightmost characters.
            // Example: lpad(4,"7") gives "0007", lpad(3,"12345") gives "345", and length 0 gives
            // "". A negative length throws.
            while (number.Length < length)
            {
                number = "0" + number;
            }
            number = number.Substring(number.Length - length, length);
            return number;
        }
        /// <summary>
        /// 获取形成转码
        /// </summary>
        /// <param name="pr_id"></param>
        /// <param name="kind"></param>
        /// <returns></returns>
        public static string GetOutBoxCode(string pr_id, string kind)
        {
            // Builds a pack barcode from the product id and a running number when the product's
            // trace kind matches kind; every other case returns an empty string.
            StringBuilder TempBarcode = new StringBuilder();
            object TempObj = dh.getFieldDataByCondition("product", "pr_tracekind", "pr_id=:ID", pr_id);
            if (TempObj.ToString() != "")
            {
                // Only kinds "1" and "2" qualify, and only when they equal the product's
                // pr_tracekind.
                if (  (kind.Equals("1") && TempObj.ToString() =="1" )  ||( kind.Equals("2") && TempObj.ToString() == "2"))
                {

                    DataTable result = dh.getFieldsDataByCondition("barcodeSet", new string[] { "bs_id ,bs_lenprid,bs_lennum,bs_maxnum" }, "bs_type='PACK'");
                    if (result.Rows.Count > 0)
                    {
                        // Example: bs_lenprid 4 and product id "12" give "0012", bs_lennum 5 and
                        // bs_maxnum "37" give "00037", so the code is "001200037".
                        TempBarcode.Append(lpad(int.Parse(result.Rows[0]["bs_lenprid"].ToString()), pr_id));
                        TempBarcode.Append(lpad(int.Parse(result.Rows[0]["bs_lennum"].ToString()), result.Rows[0]["bs_maxnum"].ToString()));
                        // The counter is raised after its value was read, so the next call uses 38
                        // in the example.
                        dh.UpdateByCondition("barcodeSet", "bs_maxnum=bs_maxnum+1", "bs_type='PACK' and  bs_id=" + result.Rows[0]["bs_id"]);
                    }
                    else
                    {
                        return TempBarcode.ToString();
                    }
                }
                else
                {
                    return TempBarcode.ToString();

                }
            }
            return TempBarcode.ToString();
        }
        /// <summary>
        /// 更新makeserial的工序代码
        /// </summary>
        /// <param name="iSnCode"></param>
        /// <param name="iMakeCode"></param>
        public static void UpDateNextStepCode(string iSnCode,string iMakeCode)
        {
            // Moves ms_stepcode, not ms_nextstepcode, to the routing's next step after the
            // serial's current step; at the last step the subquery finds no next step and the code
            // becomes NULL.
            dh.ExecuteSql("update makeserial set ms_stepcode=(select mcd_nextstepcode from makecraftdetail where mcd_macode=:MakeCode and mcd_stepcode=ms_stepcode) where ms_sncode=:SnCode","update", iMakeCode, iSnCode);
        }

        #endregion

    }
}
