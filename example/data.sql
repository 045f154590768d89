-- one employee at one station source, a craft of three steps and one released make order
insert into employee (em_code, em_password) values ('EMP01', '123456');
insert into cs$empgroup (eg_emcode, eg_groupcode) values ('EMP01', 'G01');
insert into cs$userresource (ur_groupcode, ur_resourcecode) values ('G01', 'SRC01');
insert into source (sc_code, sc_statuscode, sc_stepcode, sc_stepname, sc_linecode) values ('SRC01', 'AUDITED', 'S01', '组装', 'L01');
insert into product (pr_id, pr_code, pr_detail) values (1, 'P01', '成品');
insert into craft (cr_id, cr_code) values (1, 'CR01');
insert into craftdetail (cd_crid, cd_stepcode) values (1, 'S01');
insert into craftdetail (cd_crid, cd_stepcode) values (1, 'S02');
insert into craftdetail (cd_crid, cd_stepcode) values (1, 'S03');
insert into make (ma_id, ma_code, ma_prodcode, ma_craftcode, ma_craftname, ma_statuscode, ma_wccode, ma_linecode, ma_kind)
  values (1, 'MO01', 'P01', 'CR01', '整机工艺', 'STARTED', 'WC01', 'L01', 'NORMAL');
insert into makecraftdetail (mcd_macode, mcd_mccode, mcd_detno, mcd_stepcode, mcd_stepname, mcd_nextstepcode) values ('MO01', 'MO01', 1, 'S01', '组装', 'S02');
insert into makecraftdetail (mcd_macode, mcd_mccode, mcd_detno, mcd_stepcode, mcd_stepname, mcd_nextstepcode) values ('MO01', 'MO01', 2, 'S02', '测试', 'S03');
insert into makecraftdetail (mcd_macode, mcd_mccode, mcd_detno, mcd_stepcode, mcd_stepname, mcd_nextstepcode) values ('MO01', 'MO01', 3, 'S03', '包装', null);
