-- MES接口: the tables, sequences and view that the SQL of LogicHandler and DataHelper names (Oracle DDL)
create table employee (em_code VARCHAR2(50), em_password VARCHAR2(100));
create table cs$empgroup (eg_emcode VARCHAR2(50), eg_groupcode VARCHAR2(50));
create table cs$userresource (ur_groupcode VARCHAR2(50), ur_resourcecode VARCHAR2(50));
create table source (sc_code VARCHAR2(50), sc_statuscode VARCHAR2(20), sc_stepcode VARCHAR2(50), sc_stepname VARCHAR2(100), sc_linecode VARCHAR2(50));
create table step (st_code VARCHAR2(50), st_rstepcode VARCHAR2(50));
create table craft (cr_id NUMBER, cr_code VARCHAR2(50));
create table craftdetail (cd_crid NUMBER, cd_stepcode VARCHAR2(50), cd_iftest NUMBER default 0, cd_ifsnchange NUMBER default 0,
  cd_ifoqc NUMBER default 0, cd_ifinput NUMBER default 0, cd_ifpack NUMBER default 0, cd_ifreduce NUMBER default 0);
create table product (pr_id NUMBER, pr_code VARCHAR2(50), pr_detail VARCHAR2(200), pr_kind VARCHAR2(50), pr_manutype VARCHAR2(50),
  pr_qualmethod VARCHAR2(50), pr_qcbatchqty NUMBER, pr_tracekind NUMBER);
create table productkind (pk_name VARCHAR2(50), pk_qualmethod VARCHAR2(50));
create table make (ma_id NUMBER, ma_code VARCHAR2(50), ma_prodcode VARCHAR2(50), ma_craftcode VARCHAR2(50), ma_craftname VARCHAR2(100),
  ma_statuscode VARCHAR2(20), ma_wccode VARCHAR2(50), ma_linecode VARCHAR2(50), ma_kind VARCHAR2(50), ma_madeqty NUMBER default 0,
  ma_checkno VARCHAR2(50), ma_nowcheckqty NUMBER default 0);
create table makecraftdetail (mcd_macode VARCHAR2(50), mcd_mccode VARCHAR2(50), mcd_detno NUMBER, mcd_stepcode VARCHAR2(50),
  mcd_stepname VARCHAR2(100), mcd_nextstepcode VARCHAR2(50), mcd_inqty NUMBER default 0, mcd_outqty NUMBER default 0, mcd_okqty NUMBER default 0);
create table makeserial (ms_id NUMBER, ms_code VARCHAR2(50), ms_sncode VARCHAR2(50), ms_psn VARCHAR2(50), ms_makecode VARCHAR2(50),
  ms_prodcode VARCHAR2(50), ms_indate DATE, ms_wccode VARCHAR2(50), ms_craftcode VARCHAR2(50), ms_craftname VARCHAR2(100),
  ms_stepcode VARCHAR2(50), ms_nextstepcode VARCHAR2(50), ms_paststep VARCHAR2(1000), ms_status NUMBER, ms_sourcecode VARCHAR2(50),
  ms_checkno VARCHAR2(50), ms_outboxcode VARCHAR2(50), ms_mac VARCHAR2(50), ms_bt VARCHAR2(50), ms_meid VARCHAR2(50),
  ms_netcode VARCHAR2(50), ms_imei1 VARCHAR2(50), ms_imei2 VARCHAR2(50), ms_imei3 VARCHAR2(50),
  ms_othcode1 VARCHAR2(50), ms_othcode2 VARCHAR2(50), ms_othcode3 VARCHAR2(50));
create table makeprocess (mp_id NUMBER, mp_makecode VARCHAR2(50), mp_maid NUMBER, mp_mscode VARCHAR2(50), mp_sncode VARCHAR2(50),
  mp_stepcode VARCHAR2(50), mp_stepname VARCHAR2(100), mp_craftcode VARCHAR2(50), mp_craftname VARCHAR2(100), mp_kind VARCHAR2(50),
  mp_result VARCHAR2(200), mp_indate DATE, mp_inman VARCHAR2(50), mp_wccode VARCHAR2(50), mp_linecode VARCHAR2(50), mp_sourcecode VARCHAR2(50));
create table makeimeilist (mil_id NUMBER, mil_sncode VARCHAR2(50), mil_makecode VARCHAR2(50), mil_status VARCHAR2(20),
  mil_mac VARCHAR2(50), mil_bt VARCHAR2(50), mil_meid VARCHAR2(50), mil_netcode VARCHAR2(50), mil_psn VARCHAR2(50),
  mil_imei1 VARCHAR2(50), mil_imei2 VARCHAR2(50), mil_imei3 VARCHAR2(50),
  mil_othcode1 VARCHAR2(50), mil_othcode2 VARCHAR2(50), mil_othcode3 VARCHAR2(50));
create table steptestdetail (std_id NUMBER, std_sn VARCHAR2(50), std_makecode VARCHAR2(50), std_class VARCHAR2(100),
  std_subclass1 VARCHAR2(100), std_subclass2 VARCHAR2(100), std_subclass3 VARCHAR2(100), std_maxvalue VARCHAR2(50),
  std_minvalue VARCHAR2(50), std_actualvalue VARCHAR2(50), std_value1 VARCHAR2(100), std_value2 VARCHAR2(100),
  std_value3 VARCHAR2(100), std_testresult VARCHAR2(50), std_date DATE, std_rescode VARCHAR2(50));
create table makebad (mb_id NUMBER, mb_makecode VARCHAR2(50), mb_mscode VARCHAR2(50), mb_sncode VARCHAR2(50), mb_inman VARCHAR2(50),
  mb_indate DATE, mb_stepcode VARCHAR2(50), mb_sourcecode VARCHAR2(50), mb_badcode VARCHAR2(50), mb_badtable VARCHAR2(50),
  mb_soncode VARCHAR2(50), mb_status VARCHAR2(10), mb_badremark VARCHAR2(200));
create table stepproduct (sp_id NUMBER, sp_mothercode VARCHAR2(50), sp_soncode VARCHAR2(50), sp_stepcode VARCHAR2(50), sp_craftcode VARCHAR2(50));
create table barcode (bar_code VARCHAR2(50), bar_remain NUMBER);
create table craftmaterial (cm_id NUMBER, cm_makecode VARCHAR2(50), cm_maid NUMBER, cm_maprodcode VARCHAR2(50), cm_mccode VARCHAR2(50),
  cm_soncode VARCHAR2(50), cm_mscode VARCHAR2(50), cm_sncode VARCHAR2(50), cm_stepcode VARCHAR2(50), cm_stepname VARCHAR2(100),
  cm_craftcode VARCHAR2(50), cm_craftname VARCHAR2(100), cm_barcode VARCHAR2(50), cm_inqty NUMBER, cm_indate DATE,
  cm_inman VARCHAR2(50), cm_linecode VARCHAR2(50), cm_wccode VARCHAR2(50), cm_sourcecode VARCHAR2(50), cm_spid NUMBER);
create table makesourcestock (mss_id NUMBER, mss_makecode VARCHAR2(50), mss_stepcode VARCHAR2(50), mss_linecode VARCHAR2(50),
  mss_prodcode VARCHAR2(50), mss_barcode VARCHAR2(50), mss_baseqty NUMBER, mss_remain NUMBER, mss_useqty NUMBER);
create table makesmtlocation (msl_id NUMBER, msl_makecode VARCHAR2(50), msl_linecode VARCHAR2(50), msl_location VARCHAR2(50),
  msl_table VARCHAR2(50), msl_baseqty NUMBER, msl_remainqty NUMBER, msl_status NUMBER, msl_validtime DATE, msl_invalidtime DATE, msl_efftime DATE);
create table reducesteprecord (rsd_id NUMBER, rsd_macode VARCHAR2(50), rsd_maprodcode VARCHAR2(50), rsd_table VARCHAR2(50),
  rsd_sncode VARCHAR2(50), rsd_linecode VARCHAR2(50), rsd_sourcecode VARCHAR2(50));
create table barcodeset (bs_id NUMBER, bs_type VARCHAR2(20), bs_lenprid NUMBER, bs_lennum NUMBER, bs_maxnum NUMBER);
create table messagelog (ml_id NUMBER, ml_date DATE, ml_man VARCHAR2(50), ml_content VARCHAR2(1000), ml_result VARCHAR2(200),
  ml_search VARCHAR2(1000), code VARCHAR2(50));
create table maxnumbers (mn_tablename VARCHAR2(100), mn_number NUMBER);
create table oqcbatch (ob_id NUMBER, ob_checkno VARCHAR2(50), ob_source VARCHAR2(20), ob_status VARCHAR2(20), ob_indate DATE,
  ob_checkman VARCHAR2(50), ob_prodcode VARCHAR2(50), ob_makecode VARCHAR2(50), ob_projectcode VARCHAR2(50), ob_remark VARCHAR2(200),
  ob_batchqty NUMBER, ob_okqty NUMBER, ob_ngqty NUMBER, ob_maxngacceptqty NUMBER, ob_result VARCHAR2(20));
create table oqcbatchdetail (obd_id NUMBER, obd_obid NUMBER, obd_checkno VARCHAR2(50), obd_sncode VARCHAR2(50),
  obd_outboxcode VARCHAR2(50), obd_makecode VARCHAR2(50), obd_builddate DATE);
create table oqcitems (oi_id NUMBER, oi_checkno VARCHAR2(50), oi_projectcode VARCHAR2(50), oi_checkkind VARCHAR2(50),
  oi_sampleqty NUMBER, oi_checkqty NUMBER, oi_ngqty NUMBER);
create table qua_project (pr_id NUMBER, pr_code VARCHAR2(50));
create table qua_projectdetail (pd_prid NUMBER, pd_ciid NUMBER);
create table qua_checkitem (ci_id NUMBER, ci_kind VARCHAR2(50));
create table configs (code VARCHAR2(50), caller VARCHAR2(100), data VARCHAR2(200));
create table datalistdetail (dld_id NUMBER, dld_caller VARCHAR2(100), dld_field VARCHAR2(100), dld_caption VARCHAR2(100), dld_table VARCHAR2(100));
create table form (fo_id NUMBER, fo_caller VARCHAR2(100));
create table formdetail (fd_foid NUMBER, fd_field VARCHAR2(100), fd_caption VARCHAR2(100), fd_table VARCHAR2(100));
create table detailgrid (dg_caller VARCHAR2(100), dg_field VARCHAR2(100), dg_caption VARCHAR2(100), dg_table VARCHAR2(100));
create table dbfindsetui (ds_caller VARCHAR2(100), ds_whichui VARCHAR2(100), ds_findtoui VARCHAR2(500), ds_dbcaption VARCHAR2(500), ds_tables VARCHAR2(200));
create view mes_package_view as select ms_sncode v_barcode, ms_outboxcode v_outboxcode from makeserial;
create sequence makeserial_seq;
create sequence makeprocess_seq;
create sequence steptestdetail_seq;
create sequence makebad_seq;
create sequence craftmaterial_seq;
create sequence reducesteprecord_seq;
create sequence messagelog_seq;
create sequence oqcbatch_seq;
create sequence oqcbatchdetail_seq;
