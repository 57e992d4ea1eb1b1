-- Sample data (a stand-in for the system's own code tables): areas, two units with their staff,
-- and two operators. czy01 (unit 4401060001) holds every permission on sj_ylfn_jbzl, sj_ylfn_sfb and
-- sj_yqgl_jbzl; czy02 (unit 4401040001) only those on sj_ylfn_jbzl. A unit's user id (yhid) is its
-- unit id, as the code's notices assume (sj_fybj_tzxx.yhid is the sender's unit id).
insert into dbo.dm_xtgl_xzdq (dqid, arrdqid, dqmc, dqfhmc) values
    ('440000', '440000', '广东省', '广东省'),
    ('440100', '440000,440100', '广州市', '广东省广州市'),
    ('440104', '440000,440100,440104', '越秀区', '广东省广州市越秀区'),
    ('440106', '440000,440100,440106', '天河区', '广东省广州市天河区');
insert into dbo.dm_xtgl_dwdm (dwid, yhid, mc, dqid) values
    ('4401060001', '4401060001', '天河区妇幼保健院', '440106'),
    ('4401040001', '4401040001', '越秀区妇幼保健院', '440104');
-- gndm 09014: receives transfer notices.
insert into dbo.dm_xtgl_dw_rydm (ryid, yhid, dwid, xm, gndm) values
    ('r0101', '4401060001', '4401060001', '张医生', '09014'),
    ('r0102', '4401060001', '4401060001', '陈护士', '09001,09014'),
    ('r0401', '4401040001', '4401040001', '李医生', '09014');
insert into dbo.loginczy (czyid, ksid, yhid, dwid, dwmc, ryid, xm, czyjb, dqid) values
    ('czy01', '', '4401060001', '4401060001', '天河区妇幼保健院', 'r0101', '张医生', 3, '440106'),
    ('czy02', '', '4401040001', '4401040001', '越秀区妇幼保健院', 'r0401', '李医生', 3, '440104');
insert into dbo.xt_czyqx (czyid, bm, qx)
    select 'czy01', bm, qx from unnest(array['sj_ylfn_jbzl', 'sj_ylfn_sfb', 'sj_yqgl_jbzl']) bm, unnest(array['add', 'edit', 'delete', 'permit', 'browse']) qx
    union all select 'czy02', 'sj_ylfn_jbzl', qx from unnest(array['add', 'edit', 'delete', 'permit', 'browse']) qx;
-- Stock for the supply handout.
insert into dbo.sj_wz_kcb (kcid, yhid, wzmc, sl, dwid, zt, last_modified) values
    ('kc01', '4401060001', '叶酸片', 100, '4401060001', 0, localtimestamp);
