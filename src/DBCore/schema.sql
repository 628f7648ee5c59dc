-- Back end schema (SQL Server). Four databases: user centre, sign-in accounts, school, knowledge base;
-- their names are the settings Database:US, AU, EDU and HT. Standard rows (bz_*) at the end of each part.
create database dmgl_us
go
create database dmgl_au
go
create database dmgl_edu
go
create database dmgl_ht
go

use dmgl_us
go
create table dbo.bz_yydm (
    yhid nvarchar(200) not null,
    yyid nvarchar(200) not null,
    yymc nvarchar(200) null,
    yycx nvarchar(200) null,
    ptyw bit null,
    xh int null,
    zt tinyint null,
    primary key (yhid,yyid)
);
create table dbo.dm_yhz (
    yhid nvarchar(200) not null,
    yhzmc nvarchar(200) null,
    yhzfl nvarchar(200) null,
    yhzlx nvarchar(200) null,
    fzr nvarchar(200) null,
    fzr_dh nvarchar(200) null,
    fzr_yx nvarchar(200) null,
    dwid nvarchar(200) null,
    zt tinyint null,
    last_modified datetime null,
    primary key (yhid)
);
create table dbo.dm_dwdm (
    yhid nvarchar(200) not null,
    dwid nvarchar(200) not null,
    dwid_f nvarchar(200) null,
    dwmc nvarchar(200) null,
    pybm nvarchar(200) null,
    dwxz nvarchar(200) null,
    dwjb tinyint null,
    dwlb nvarchar(200) null,
    zzjhdm nvarchar(200) null,
    txdz nvarchar(200) null,
    lng nvarchar(200) null,
    lat nvarchar(200) null,
    lxr nvarchar(200) null,
    lxr_dh nvarchar(200) null,
    dqid nvarchar(200) null,
    syzt bit null,
    syzt_sm nvarchar(200) null,
    bz nvarchar(4000) null,
    zt tinyint null,
    cjrq datetime null,
    cjr nvarchar(200) null,
    cjrid nvarchar(200) null,
    last_modified datetime null,
    primary key (yhid,dwid)
);
create table dbo.dm_dw_bmdm (
    yhid nvarchar(200) not null,
    bmid nvarchar(200) not null,
    bmid_f nvarchar(200) null,
    bmmc nvarchar(200) null,
    bmxx nvarchar(200) null,
    ty tinyint null,
    bz nvarchar(4000) null,
    dwid nvarchar(200) not null,
    zt tinyint null,
    cjrq datetime null,
    cjr nvarchar(200) null,
    cjrid nvarchar(200) null,
    last_modified datetime null,
    primary key (yhid,dwid,bmid)
);
create table dbo.dm_dw_rydm (
    yhid nvarchar(200) not null,
    ryid nvarchar(200) not null,
    ryid_f nvarchar(200) null,
    gh nvarchar(200) null,
    xm nvarchar(200) null,
    xb nvarchar(200) null,
    csrq datetime null,
    lxdh nvarchar(200) null,
    sfz_hm nvarchar(200) null,
    dzyx nvarchar(200) null,
    bmid nvarchar(200) null,
    bmmc nvarchar(200) null,
    zw nvarchar(200) null,
    fjhm nvarchar(200) null,
    txdz nvarchar(200) null,
    rzsj datetime null,
    ty bit null,
    ty_sm nvarchar(200) null,
    bmgl bit null,
    bz nvarchar(4000) null,
    dwid nvarchar(200) null,
    zt tinyint null,
    cjrq datetime null,
    cjr nvarchar(200) null,
    cjrid nvarchar(200) null,
    last_modified datetime null,
    primary key (yhid,ryid)
);
create table dbo.dm_qxgl_js (
    yhid nvarchar(200) not null,
    jsid nvarchar(200) not null,
    jsdm nvarchar(200) null,
    jsmc nvarchar(200) null,
    sm nvarchar(4000) null,
    jsjb tinyint null,
    jsjbmc nvarchar(200) null,
    ty bit null,
    gd bit null,
    zt tinyint null,
    cjrq datetime null,
    cjrid nvarchar(200) null,
    cjr nvarchar(200) null,
    last_modified datetime null,
    primary key (yhid,jsid)
);
create table dbo.dm_qxgl_czy (
    yhid nvarchar(200) not null,
    czyid nvarchar(200) not null,
    ryid nvarchar(200) null,
    userid nvarchar(200) null,
    bjdm nvarchar(200) null,
    dm nvarchar(200) null,
    mm nvarchar(200) null,
    czyjbmc nvarchar(200) null,
    czyjb tinyint null,
    mb bit null,
    ty bit null,
    pas_lastmodified datetime null,
    bz nvarchar(4000) null,
    zt tinyint null,
    dwid nvarchar(200) null,
    cjrq datetime null,
    cjryid nvarchar(200) null,
    cjr nvarchar(200) null,
    last_modified datetime null,
    primary key (yhid,czyid)
);
create table dbo.dm_qxgl_czyjs (
    yhid nvarchar(200) not null,
    czyid nvarchar(200) not null,
    jsid nvarchar(200) not null,
    cjrq datetime null,
    cjrid nvarchar(200) null,
    cjr nvarchar(200) null,
    dwid nvarchar(200) null,
    zt tinyint null,
    last_modified datetime null,
    primary key (yhid,czyid,jsid)
);
create table dbo.dm_qxgl_js_glmk (
    yhid nvarchar(200) not null,
    jsid nvarchar(200) not null,
    yyid nvarchar(200) not null,
    yycx nvarchar(200) null,
    zt tinyint null,
    last_modified datetime null,
    primary key (yhid,jsid,yyid)
);
create table dbo.dm_qxgl_js_qx (
    yhid nvarchar(200) not null,
    jsid nvarchar(200) not null,
    dxlbdm nvarchar(200) not null,
    czdm nvarchar(200) not null,
    zt tinyint null,
    last_modified datetime null,
    primary key (yhid,jsid,dxlbdm,czdm)
);
create table dbo.dm_xtsz (
    yhid nvarchar(200) not null,
    sjid nvarchar(200) not null,
    yyid nvarchar(200) null,
    yycx nvarchar(200) null,
    dm nvarchar(200) null,
    mc nvarchar(200) null,
    ty bit null,
    xs bit null,
    gd bit null,
    lx nvarchar(200) null,
    dqz nvarchar(200) null,
    mrz nvarchar(200) null,
    qzfw nvarchar(4000) null,
    bz nvarchar(4000) null,
    zt tinyint null,
    last_modified datetime null,
    primary key (yhid,sjid)
);
create table dbo.dm_xtsz_local (
    yhid nvarchar(200) not null,
    sjid nvarchar(200) not null,
    dwid nvarchar(200) not null,
    yyid nvarchar(200) null,
    yycx nvarchar(200) null,
    dm nvarchar(200) null,
    mc nvarchar(200) null,
    ty bit null,
    xs bit null,
    gd bit null,
    lx nvarchar(200) null,
    dqz nvarchar(200) null,
    mrz nvarchar(200) null,
    qzfw nvarchar(4000) null,
    bz nvarchar(4000) null,
    zt tinyint null,
    last_modified datetime null,
    primary key (yhid,sjid,dwid)
);
create table dbo.dm_sjzd_lb (
    yhid nvarchar(200) not null,
    zdlbid nvarchar(200) not null,
    yyid nvarchar(200) null,
    yymc nvarchar(200) null,
    zdlbid_f nvarchar(200) null,
    lb nvarchar(200) null,
    fzlb nvarchar(200) null,
    dm nvarchar(200) null,
    mc nvarchar(200) null,
    sd bit null,
    ty bit null,
    yz bit null,
    bzjb nvarchar(200) null,
    sm nvarchar(4000) null,
    zt tinyint null,
    last_modified datetime null,
    primary key (yhid,zdlbid)
);
create table dbo.dm_sjzd_xm (
    yhid nvarchar(200) not null,
    zdxmid nvarchar(200) not null,
    zdlbid nvarchar(200) null,
    zdlb nvarchar(200) null,
    fzlb nvarchar(200) null,
    dm nvarchar(200) null,
    mc nvarchar(200) null,
    fzdm nvarchar(200) null,
    sd bit null,
    ty bit null,
    bzjb nvarchar(200) null,
    xh tinyint null,
    sm nvarchar(4000) null,
    zt tinyint null,
    last_modified datetime null,
    primary key (yhid,zdxmid)
);
create table dbo.sj_xlh (
    yhid nvarchar(200) not null,
    xlh nvarchar(4000) null,
    stoken nvarchar(200) null,
    sy bit null,
    zt tinyint null,
    last_modified datetime null,
    primary key (yhid)
);
create table dbo.sj_yw_gdjl (
    yhid nvarchar(200) not null,
    gdid nvarchar(200) not null,
    dh nvarchar(200) null,
    gdlx nvarchar(200) null,
    gdrq datetime null,
    gdtitle nvarchar(200) null,
    gdlr nvarchar(4000) null,
    tjyhid nvarchar(200) null,
    tjyhmc nvarchar(200) null,
    tjdwid nvarchar(200) null,
    tjdwmc nvarchar(200) null,
    tjr nvarchar(200) null,
    tjrid nvarchar(200) null,
    gdsl bit null,
    gdsl_sj datetime null,
    gdsl_slr nvarchar(200) null,
    gdsl_slrid nvarchar(200) null,
    gdsl_sljg nvarchar(200) null,
    gdsl_sljgsm nvarchar(200) null,
    bz nvarchar(4000) null,
    zt tinyint null,
    cjrq datetime null,
    last_modified datetime null,
    primary key (yhid,gdid)
);
create table dbo.bz_menus (
    cdid nvarchar(50) not null,
    cdid_f nvarchar(50) null,
    yyid nvarchar(50) null,
    cdmc nvarchar(200) null,
    cdlj nvarchar(200) null,
    icon nvarchar(50) null,
    xh int null,
    zt tinyint null,
    primary key (cdid)
);
create table dbo.bz_xzdq (
    yhid nvarchar(50) not null,
    dqid nvarchar(20) not null,
    dqid_f nvarchar(20) null,
    pybm nvarchar(50) null,
    dqmc nvarchar(100) null,
    dqfhmc nvarchar(200) null,
    xzjb int null,
    xzjbmc nvarchar(20) null,
    ty bit null,
    lng nvarchar(20) null,
    lat nvarchar(20) null,
    zt tinyint null,
    primary key (yhid, dqid)
);
create table dbo.bz_qxgl_dxlb (
    dxlbid nvarchar(20) not null,
    dxlbdm nvarchar(50) null,
    dxlbmc nvarchar(100) null,
    yyid nvarchar(50) null,
    syzt bit null,
    zt tinyint null,
    primary key (dxlbid)
);
create table dbo.bz_qxgl_czdx (
    dxlbid nvarchar(20) not null,
    dxdm nvarchar(50) not null,
    dxmc nvarchar(100) null,
    syzt bit null,
    zt tinyint null,
    primary key (dxlbid, dxdm)
);
create table dbo.bz_dwbm (
    hyfl nvarchar(50) not null,
    bmid nvarchar(50) not null,
    bmid_f nvarchar(50) null,
    bmmc nvarchar(200) null,
    bmxx nvarchar(200) null,
    ty tinyint null,
    bz nvarchar(4000) null,
    zt tinyint null,
    primary key (hyfl, bmid)
);
create table dbo.bz_xtsz (
    yhid nvarchar(50) not null,
    sjid nvarchar(50) not null,
    yyid nvarchar(50) null,
    yycx nvarchar(50) null,
    dm nvarchar(50) null,
    mc nvarchar(200) null,
    ty bit null,
    xs bit null,
    gd bit null,
    lx nvarchar(50) null,
    dqz nvarchar(200) null,
    mrz nvarchar(200) null,
    qzfw nvarchar(4000) null,
    bz nvarchar(4000) null,
    zt tinyint null,
    last_modified datetime null,
    primary key (yhid, sjid)
);
create table dbo.bz_sjzd_lb (
    yhid nvarchar(50) not null,
    zdlbid nvarchar(50) not null,
    yyid nvarchar(50) null,
    yymc nvarchar(200) null,
    zdlbid_f nvarchar(50) null,
    lb nvarchar(50) null,
    fzlb nvarchar(50) null,
    dm nvarchar(50) null,
    mc nvarchar(200) null,
    sd bit null,
    ty bit null,
    yz bit null,
    bzjb nvarchar(20) null,
    sm nvarchar(4000) null,
    zt tinyint null,
    ptzd bit null,
    last_modified datetime null,
    primary key (yhid, zdlbid)
);
create table dbo.bz_sjzd_xm (
    yhid nvarchar(50) not null,
    zdxmid nvarchar(50) not null,
    zdlbid nvarchar(50) null,
    zdlb nvarchar(50) null,
    fzlb nvarchar(50) null,
    dm nvarchar(50) null,
    mc nvarchar(200) null,
    fzdm nvarchar(50) null,
    sd bit null,
    ty bit null,
    bzjb nvarchar(20) null,
    xh tinyint null,
    sm nvarchar(4000) null,
    zt tinyint null,
    ptzd bit null,
    last_modified datetime null,
    primary key (yhid, zdxmid)
);

-- apps: ptyw marks those of the platform itself
insert into dbo.bz_yydm (yhid, yyid, yymc, yycx, ptyw, xh, zt) values
    ('000000', '100', '在线升级', 'upgrade', 1, 1, 0),
    ('000000', '101', '用户中心', 'usercenter', 0, 2, 0),
    ('000000', '102', '智慧校园', 'campus', 0, 3, 0);

insert into dbo.bz_menus (cdid, cdid_f, yyid, cdmc, cdlj, icon, xh, zt) values
    ('101001', '-1', '101', '组织架构', '/org', 'apartment', 1, 0),
    ('101001001', '101001', '101', '企业管理', '/org/dw', 'bank', 1, 0),
    ('101001002', '101001', '101', '部门人员', '/org/bm', 'team', 2, 0),
    ('101002', '-1', '101', '权限管理', '/auth', 'lock', 2, 0),
    ('101002001', '101002', '101', '角色管理', '/auth/js', 'safety', 1, 0),
    ('101002002', '101002', '101', '操作员管理', '/auth/czy', 'user', 2, 0),
    ('101003', '-1', '101', '系统设置', '/setting', 'setting', 3, 0),
    ('102001', '-1', '102', '年级班级', '/school/nj', 'read', 1, 0),
    ('102002', '-1', '102', '心理量表', '/school/lb', 'form', 2, 0),
    ('102003', '-1', '102', '监控报表', '/school/report', 'bar-chart', 3, 0);

insert into dbo.bz_xzdq (yhid, dqid, dqid_f, pybm, dqmc, dqfhmc, xzjb, xzjbmc, ty, lng, lat, zt) values
    ('000000', '110000', '0', 'BJS', '北京市', '北京市', 1, '省级', 0, '116.40', '39.90', 0),
    ('000000', '110100', '110000', 'SXQ', '市辖区', '北京市市辖区', 2, '地级', 0, '116.40', '39.90', 0),
    ('000000', '110101', '110100', 'DCQ', '东城区', '北京市东城区', 3, '县级', 0, '116.42', '39.93', 0),
    ('000000', '110102', '110100', 'XCQ', '西城区', '北京市西城区', 3, '县级', 0, '116.37', '39.91', 0),
    ('000000', '330000', '0', 'ZJS', '浙江省', '浙江省', 1, '省级', 0, '120.15', '30.27', 0),
    ('000000', '330100', '330000', 'HZS', '杭州市', '浙江省杭州市', 2, '地级', 0, '120.15', '30.27', 0),
    ('000000', '330102', '330100', 'SCQ', '上城区', '浙江省杭州市上城区', 3, '县级', 0, '120.17', '30.25', 0);

-- permission objects (one for each object code the handlers check) and their actions
insert into dbo.bz_qxgl_dxlb (dxlbid, dxlbdm, dxlbmc, yyid, syzt, zt) values
    ('001','dm_yhz','用户组','101',1,0),
    ('002','dm_dwdm','企业','101',1,0),
    ('003','dm_dw_bmdm','部门','101',1,0),
    ('004','dm_dw_rydm','人员','101',1,0),
    ('005','dm_zzjg','组织结构','101',1,0),
    ('006','dm_qxgl_js','角色','101',1,0),
    ('007','dm_qxgl_czy','操作员','101',1,0),
    ('008','sj_xlh','序列号','101',1,0),
    ('009','bz_xzdq','行政地区','101',1,0),
    ('010','dm_xtsz','系统配置','101',1,0),
    ('011','dm_xtsz_local','本地配置','101',1,0),
    ('012','dm_sjzd','数据字典','101',1,0),
    ('013','dm_xx_njxx','年级','102',1,0),
    ('014','dm_xx_bjxx','班级','102',1,0),
    ('015','dm_lb','量表','102',1,0),
    ('016','dm_wtjd','问题建档','102',1,0),
    ('017','dm_face','人脸','102',1,0),
    ('018','sj_report','监控报表','102',1,0);
insert into dbo.bz_qxgl_czdx (dxlbid, dxdm, dxmc, syzt, zt) values
    ('001','browse','浏览',1,0),
    ('001','add','新增',1,0),
    ('001','edit','修改',1,0),
    ('001','delete','删除',1,0),
    ('002','browse','浏览',1,0),
    ('002','add','新增',1,0),
    ('002','edit','修改',1,0),
    ('002','delete','删除',1,0),
    ('003','browse','浏览',1,0),
    ('003','add','新增',1,0),
    ('003','edit','修改',1,0),
    ('003','delete','删除',1,0),
    ('004','browse','浏览',1,0),
    ('004','add','新增',1,0),
    ('004','edit','修改',1,0),
    ('004','delete','删除',1,0),
    ('005','browse','浏览',1,0),
    ('005','add','新增',1,0),
    ('005','edit','修改',1,0),
    ('005','delete','删除',1,0),
    ('006','browse','浏览',1,0),
    ('006','add','新增',1,0),
    ('006','edit','修改',1,0),
    ('006','delete','删除',1,0),
    ('007','browse','浏览',1,0),
    ('007','add','新增',1,0),
    ('007','edit','修改',1,0),
    ('007','delete','删除',1,0),
    ('008','browse','浏览',1,0),
    ('008','add','新增',1,0),
    ('008','edit','修改',1,0),
    ('008','delete','删除',1,0),
    ('008','permit','授权',1,0),
    ('009','browse','浏览',1,0),
    ('009','add','新增',1,0),
    ('009','edit','修改',1,0),
    ('009','delete','删除',1,0),
    ('010','browse','浏览',1,0),
    ('010','add','新增',1,0),
    ('010','edit','修改',1,0),
    ('010','delete','删除',1,0),
    ('011','browse','浏览',1,0),
    ('011','add','新增',1,0),
    ('011','edit','修改',1,0),
    ('011','delete','删除',1,0),
    ('012','browse','浏览',1,0),
    ('012','add','新增',1,0),
    ('012','edit','修改',1,0),
    ('012','delete','删除',1,0),
    ('012','permit','授权',1,0),
    ('013','browse','浏览',1,0),
    ('013','add','新增',1,0),
    ('013','edit','修改',1,0),
    ('013','delete','删除',1,0),
    ('014','browse','浏览',1,0),
    ('014','add','新增',1,0),
    ('014','edit','修改',1,0),
    ('014','delete','删除',1,0),
    ('015','browse','浏览',1,0),
    ('015','add','新增',1,0),
    ('015','edit','修改',1,0),
    ('015','delete','删除',1,0),
    ('016','browse','浏览',1,0),
    ('016','add','新增',1,0),
    ('016','edit','修改',1,0),
    ('016','delete','删除',1,0),
    ('017','browse','浏览',1,0),
    ('017','add','新增',1,0),
    ('017','edit','修改',1,0),
    ('017','delete','删除',1,0),
    ('018','browse','浏览',1,0),
    ('018','add','新增',1,0),
    ('018','edit','修改',1,0),
    ('018','delete','删除',1,0);

-- standard departments by tenant category (dm_yhz.yhzfl)
insert into dbo.bz_dwbm (hyfl, bmid, bmid_f, bmmc, bmxx, ty, bz, zt) values
    ('学校', '01', '-1', '校长办公室', '行政', 0, '', 0),
    ('学校', '02', '-1', '教务处', '教学', 0, '', 0),
    ('学校', '03', '-1', '心理辅导室', '教学', 0, '', 0),
    ('企业', '01', '-1', '综合部', '行政', 0, '', 0),
    ('企业', '02', '-1', '财务部', '财务', 0, '', 0);

insert into dbo.bz_xtsz (yhid, sjid, yyid, yycx, dm, mc, ty, xs, gd, lx, dqz, mrz, qzfw, bz, zt, last_modified) values
    ('000000', '101001', '101', 'usercenter', 'PASSWORD_DAYS', '密码有效天数', 0, 1, 0, 'number', '90', '90', '', '操作员密码到期天数', 0, '2024-01-01'),
    ('000000', '101002', '101', 'usercenter', 'LOGIN_MODE', '登录方式', 0, 1, 0, 'combobox', '手机号', '手机号', '手机号;邮箱', '操作员登录代码的类型', 0, '2024-01-01'),
    ('000000', '102001', '102', 'campus', 'FACE_THRESHOLD', '人脸比对阈值', 0, 1, 0, 'number', '80', '80', '', '人脸库比对的相似度', 0, '2024-01-01');

-- dictionaries: ptzd marks those of the platform itself
insert into dbo.bz_sjzd_lb (yhid, zdlbid, yyid, yymc, zdlbid_f, lb, fzlb, dm, mc, sd, ty, yz, bzjb, sm, zt, ptzd, last_modified) values
    ('000000', '101001', '101', '用户中心', '-1', 'XB', 'XB', '001', '性别', 1, 0, 1, 'bz', '', 0, 0, '2024-01-01'),
    ('000000', '101002', '101', '用户中心', '-1', 'ZW', 'ZW', '002', '职务', 0, 0, 1, 'bz', '', 0, 0, '2024-01-01'),
    ('000000', '102001', '102', '智慧校园', '-1', 'NJLX', 'NJLX', '001', '年级类型', 0, 0, 1, 'bz', '', 0, 0, '2024-01-01');
insert into dbo.bz_sjzd_xm (yhid, zdxmid, zdlbid, zdlb, fzlb, dm, mc, fzdm, sd, ty, bzjb, xh, sm, zt, ptzd, last_modified) values
    ('000000', '10100101', '101001', 'XB', 'XB', '01', '男', 'N', 1, 0, 'bz', 1, '', 0, 0, '2024-01-01'),
    ('000000', '10100102', '101001', 'XB', 'XB', '02', '女', 'N', 1, 0, 'bz', 2, '', 0, 0, '2024-01-01'),
    ('000000', '10100201', '101002', 'ZW', 'ZW', '01', '经理', 'JL', 0, 0, 'bz', 1, '', 0, 0, '2024-01-01'),
    ('000000', '10100202', '101002', 'ZW', 'ZW', '02', '教师', 'JS', 0, 0, 'bz', 2, '', 0, 0, '2024-01-01'),
    ('000000', '10200101', '102001', 'NJLX', 'NJLX', '01', '小学', 'XX', 0, 0, 'bz', 1, '', 0, 0, '2024-01-01'),
    ('000000', '10200102', '102001', 'NJLX', 'NJLX', '02', '初中', 'CZ', 0, 0, 'bz', 2, '', 0, 0, '2024-01-01');
go

use dmgl_au
go
create table dbo.sj_registerinfo (
    yhid nvarchar(50) not null,
    userid nvarchar(50) not null,
    userphone nvarchar(50) null,
    useremail nvarchar(100) null,
    usertype nvarchar(20) null,
    username nvarchar(100) null,
    userpassword nvarchar(200) null,
    ty bit null,
    openid nvarchar(100) null,
    dwid nvarchar(50) null,
    bz nvarchar(4000) null,
    zt tinyint null,
    cjrq datetime null,
    last_modified datetime null,
    primary key (yhid, userid)
);
create table dbo.sj_registerinfo_bind (
    yhid nvarchar(50) not null,
    bindid nvarchar(50) not null,
    userid nvarchar(50) null,
    bind_userid nvarchar(100) null,
    userid_dyb nvarchar(20) collate Chinese_PRC_CI_AS null,
    bind_time datetime null,
    bz nvarchar(200) null,
    zt tinyint null,
    last_modified datetime null,
    primary key (yhid, bindid)
);
go

use dmgl_edu
go
create table dbo.dm_xx_njxx (
    yhid nvarchar(200) not null,
    njid nvarchar(200) not null,
    nj int null,
    njmc nvarchar(200) null,
    njlx nvarchar(200) null,
    njzz nvarchar(200) null,
    njzzid nvarchar(200) null,
    njsm nvarchar(200) null,
    mid nvarchar(200) null,
    fdid nvarchar(200) null,
    ty bit null,
    bz nvarchar(4000) null,
    dwid nvarchar(200) null,
    zt tinyint null,
    cjrq datetime null,
    cjr nvarchar(200) null,
    cjrid nvarchar(200) null,
    last_modified datetime null,
    primary key (yhid,njid)
);
create table dbo.dm_xx_bjxx (
    yhid nvarchar(200) not null,
    bjid nvarchar(200) not null,
    njid nvarchar(200) null,
    bj int null,
    bjmc nvarchar(200) null,
    bjlx nvarchar(200) null,
    bzr nvarchar(200) null,
    bzrid nvarchar(200) null,
    fbzr nvarchar(200) null,
    fbzrid nvarchar(200) null,
    bjsm nvarchar(200) null,
    ty bit null,
    ty_sm nvarchar(200) null,
    bz nvarchar(4000) null,
    dwid nvarchar(200) null,
    zt tinyint null,
    cjrq datetime null,
    cjr nvarchar(200) null,
    cjrid nvarchar(200) null,
    last_modified datetime null,
    primary key (yhid,bjid)
);
create table dbo.dm_lb (
    yhid nvarchar(200) not null,
    lbid nvarchar(200) not null,
    lbfl nvarchar(200) null,
    lbmc nvarchar(200) null,
    lbdm nvarchar(200) null,
    jfsm nvarchar(4000) null,
    pfsm nvarchar(4000) null,
    zysx nvarchar(4000) null,
    zf int null,
    ty bit null,
    ty_sm nvarchar(200) null,
    bz nvarchar(4000) null,
    dwid nvarchar(200) null,
    zt tinyint null,
    cjrq datetime null,
    cjr nvarchar(200) null,
    cjrid nvarchar(200) null,
    last_modified datetime null,
    primary key (yhid,lbid)
);
create table dbo.dm_lb_xm (
    yhid nvarchar(200) not null,
    xmid nvarchar(200) not null,
    lbid nvarchar(200) null,
    xh int null,
    xmmc nvarchar(200) null,
    xmlx nvarchar(200) null,
    zdxm bit null,
    xmfz int null,
    ty bit null,
    ty_sm nvarchar(200) null,
    bz nvarchar(4000) null,
    zt tinyint null,
    last_modified datetime null,
    primary key (yhid,xmid)
);
create table dbo.dm_lb_xmmx (
    yhid nvarchar(200) not null,
    pfxid nvarchar(200) not null,
    lbid nvarchar(200) null,
    xmid nvarchar(200) null,
    xh int null,
    qz nvarchar(200) null,
    pfsm nvarchar(4000) null,
    fz int null,
    bz nvarchar(4000) null,
    zt tinyint null,
    last_modified datetime null,
    primary key (yhid,pfxid)
);
create table dbo.dm_lb_xmfz (
    yhid nvarchar(200) not null,
    pgid nvarchar(200) not null,
    lbid nvarchar(200) null,
    fz1 int null,
    fz2 int null,
    fzsm nvarchar(4000) null,
    jkjy nvarchar(4000) null,
    bz nvarchar(4000) null,
    zt tinyint null,
    last_modified datetime null,
    primary key (yhid,pgid)
);
create table dbo.dm_wtjd (
    yhid nvarchar(200) not null,
    wtid nvarchar(200) not null,
    wtfl nvarchar(200) null,
    xh int null,
    wtlr nvarchar(4000) null,
    wtda nvarchar(4000) null,
    bz nvarchar(4000) null,
    dwid nvarchar(200) null,
    zt tinyint null,
    cjrq datetime null,
    cjr nvarchar(200) null,
    cjrid nvarchar(200) null,
    last_modified datetime null,
    primary key (yhid,wtid)
);
create table dbo.dm_mindinfo (
    yhid nvarchar(200) not null,
    mid nvarchar(200) not null,
    mmc nvarchar(200) null,
    mip nvarchar(200) null,
    dwid nvarchar(200) null,
    ty bit null,
    bz nvarchar(4000) null,
    zt tinyint null,
    last_modified datetime null,
    primary key (yhid,mid)
);
create table dbo.sj_files_url (
    yhid nvarchar(200) not null,
    fileid nvarchar(200) not null,
    dwid nvarchar(200) null,
    dyb nvarchar(200) null,
    dybid nvarchar(200) null,
    filetype nvarchar(200) null,
    filename nvarchar(200) null,
    filesize nvarchar(200) null,
    fileurl nvarchar(200) null,
    zt tinyint null,
    last_modified datetime null,
    primary key (yhid,fileid)
);
create table dbo.sj_xx_xsxx (
    yhid nvarchar(200) not null,
    xsid nvarchar(200) not null,
    xh nvarchar(200) null,
    xm nvarchar(200) null,
    xb nvarchar(200) null,
    dwid nvarchar(200) null,
    njid nvarchar(200) null,
    njmc nvarchar(200) null,
    bjid nvarchar(200) null,
    bjmc nvarchar(200) null,
    fdid nvarchar(200) null,
    pid nvarchar(200) null,
    model bit null,
    rlcj bit null,
    ty bit null,
    ty_sj datetime null,
    ty_yy nvarchar(200) null,
    ty_sm nvarchar(200) null,
    ty_djr nvarchar(200) null,
    ty_djrid nvarchar(200) null,
    zt tinyint null,
    last_modified datetime null,
    primary key (yhid,xsid)
);
create table dbo.dm_event (
    yhid nvarchar(50) not null,
    eventcode nvarchar(50) not null,
    eventtext nvarchar(200) null,
    ty bit null,
    zt tinyint null,
    primary key (yhid, eventcode)
);
create table dbo.dm_location (
    yhid nvarchar(50) not null,
    locationid nvarchar(50) not null,
    dwid nvarchar(50) null,
    locationname nvarchar(200) null,
    locationtype nvarchar(50) null,
    locationinfo nvarchar(4000) null,
    ty bit null,
    zt tinyint null,
    primary key (yhid, locationid)
);
-- monitoring results of students: risk category fxfl, risk level fxdj, emotion qx (written by other programs)
create table dbo.sj_xx_xljk (
    yhid nvarchar(50) not null,
    jkid nvarchar(50) not null,
    dwid nvarchar(50) null,
    njid nvarchar(50) null,
    bjid nvarchar(50) null,
    xsid nvarchar(50) null,
    xm nvarchar(100) null,
    fxfl nvarchar(50) null,
    fxdj nvarchar(50) null,
    qx nvarchar(50) null,
    jcsj datetime null,
    zt tinyint null,
    primary key (yhid, jkid)
);
go
create view dbo.vw_xx_njxx as
    select nj.*, m.mmc, m.mip,
        (select count(1) from dbo.dm_xx_bjxx bj where bj.yhid = nj.yhid and bj.njid = nj.njid and bj.zt = 0) as bjs
    from dbo.dm_xx_njxx nj
    left join dbo.dm_mindinfo m on m.yhid = nj.yhid and m.mid = nj.mid
go
create view dbo.vw_xx_xsxx as
    select xs.*, f.fileid, f.fileurl
    from dbo.sj_xx_xsxx xs
    left join dbo.sj_files_url f on f.yhid = xs.yhid and f.dyb = 'sj_xx_xsxx' and f.dybid = xs.xsid and f.zt = 0
    where xs.zt = 0
go
-- monitoring report: an empty argument filters nothing
create procedure dbo.proc_xsxx_xljk
    @yhid varchar(50), @dwid varchar(50), @njid varchar(50), @bjid varchar(50),
    @xm nvarchar(100), @fxfl nvarchar(50), @fxdj nvarchar(50), @type varchar(20)
as
begin
    if @type = 'xltotal'
    begin
        select fxfl, count(1) as num from dbo.sj_xx_xljk
        where zt = 0 and yhid = @yhid and (@dwid = '' or dwid = @dwid) and (@njid = '' or njid = @njid)
            and (@bjid = '' or bjid = @bjid) and (@xm = '' or xm like '%' + @xm + '%')
        group by fxfl order by fxfl;
    end
    else if @type = 'xldjtotal'
    begin
        select fxdj, count(1) as num from dbo.sj_xx_xljk
        where zt = 0 and yhid = @yhid and (@dwid = '' or dwid = @dwid) and (@njid = '' or njid = @njid)
            and (@bjid = '' or bjid = @bjid) and (@xm = '' or xm like '%' + @xm + '%') and fxfl = @fxfl
        group by fxdj order by fxdj;
    end
    else if @type = 'fxdjtotal'
    begin
        select fxdj, count(1) as num from dbo.sj_xx_xljk
        where zt = 0 and yhid = @yhid and (@dwid = '' or dwid = @dwid) and (@njid = '' or njid = @njid)
            and (@bjid = '' or bjid = @bjid) and (@xm = '' or xm like '%' + @xm + '%')
        group by fxdj order by fxdj;
    end
    else if @type = 'qxtotal'
    begin
        select qx, count(1) as num from dbo.sj_xx_xljk
        where zt = 0 and yhid = @yhid and (@dwid = '' or dwid = @dwid) and (@njid = '' or njid = @njid)
            and (@bjid = '' or bjid = @bjid) and (@xm = '' or xm like '%' + @xm + '%')
        group by qx order by qx;
    end
    else if @type = 'xlmx'
    begin
        select xsid, xm, dwid, njid, bjid, fxfl, fxdj, jcsj from dbo.sj_xx_xljk
        where zt = 0 and yhid = @yhid and (@dwid = '' or dwid = @dwid) and (@njid = '' or njid = @njid)
            and (@bjid = '' or bjid = @bjid) and (@xm = '' or xm like '%' + @xm + '%')
        order by xm, jcsj;
        select xsid, xm, qx, jcsj from dbo.sj_xx_xljk
        where zt = 0 and yhid = @yhid and (@dwid = '' or dwid = @dwid) and (@njid = '' or njid = @njid)
            and (@bjid = '' or bjid = @bjid) and (@xm = '' or xm like '%' + @xm + '%') and qx is not null
        order by xm, jcsj;
    end
    else
    begin
        select xsid, xm, dwid, njid, bjid, fxfl, fxdj, qx, jcsj from dbo.sj_xx_xljk
        where zt = 0 and yhid = @yhid and (@dwid = '' or dwid = @dwid) and (@njid = '' or njid = @njid)
            and (@bjid = '' or bjid = @bjid) and (@xm = '' or xm like '%' + @xm + '%')
            and (@fxfl = '' or fxfl = @fxfl) and (@fxdj = '' or fxdj = @fxdj)
        order by xm, jcsj;
    end
end
go

use dmgl_ht
go
create table dbo.dm_zsk (
    yhid nvarchar(200) not null,
    zsid nvarchar(200) not null,
    xh int null,
    title nvarchar(200) null,
    description nvarchar(4000) null,
    groupid nvarchar(200) null,
    groupname nvarchar(200) null,
    code nvarchar(200) null,
    badge nvarchar(200) null,
    liststyle nvarchar(200) null,
    keywords nvarchar(200) null,
    author nvarchar(200) null,
    tags nvarchar(200) null,
    tags_id nvarchar(200) null,
    tags_pid nvarchar(200) null,
    xqph nvarchar(200) null,
    publistime datetime null,
    sfyc bit null,
    yc_author nvarchar(200) null,
    viewimgurl nvarchar(200) null,
    ty bit null,
    bz nvarchar(4000) null,
    dwid nvarchar(200) null,
    zt tinyint null,
    cjrq datetime null,
    cjr nvarchar(200) null,
    cjrid nvarchar(200) null,
    last_modified datetime null,
    primary key (yhid,zsid)
);
create table dbo.dm_zsk_group (
    yhid nvarchar(200) not null,
    groupid nvarchar(200) not null,
    groupname nvarchar(200) null,
    totalnum int null,
    groupinfo nvarchar(4000) null,
    bz nvarchar(4000) null,
    dwid nvarchar(200) null,
    zt tinyint null,
    cjrq datetime null,
    cjr nvarchar(200) null,
    cjrid nvarchar(200) null,
    last_modified datetime null,
    primary key (yhid,groupid)
);
create table dbo.dm_zsk_info (
    yhid nvarchar(200) not null,
    sjid nvarchar(200) not null,
    zsid nvarchar(200) null,
    xh int null,
    infotype nvarchar(200) null,
    pinfo nvarchar(4000) null,
    info nvarchar(4000) null,
    bz nvarchar(4000) null,
    zt tinyint null,
    last_modified datetime null,
    primary key (yhid,sjid)
);
create table dbo.dm_zsk_tagtype (
    yhid nvarchar(200) not null,
    tagid nvarchar(200) not null,
    mc nvarchar(200) null,
    pid nvarchar(200) null,
    zt tinyint null,
    primary key (yhid,tagid)
);
go
