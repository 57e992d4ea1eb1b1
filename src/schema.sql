-- The database of the module (PostgreSQL, standing in for SQL Server): every table, view and
-- function lives in schema dbo, so that the given SQL's "<db>.dbo.name" finds it.
-- Bit columns are smallint (0/1). Loading this file starts the schema anew.
drop schema if exists dbo cascade;
create schema dbo;

-- T-SQL's DATEDIFF and DATEADD, for the units the code uses (year; day, dd).
create function dbo.datediff(unit text, a timestamp, b timestamp) returns integer language sql immutable as $$
    select case when lower(unit) in ('year', 'yy', 'yyyy') then extract(year from b) - extract(year from a)
        else b::date - a::date end::integer $$;
create function dbo.dateadd(unit text, n integer, d timestamp) returns timestamp language sql immutable as $$
    select d + n * ('1 ' || case when lower(unit) in ('dd', 'd') then 'day' else unit end)::interval $$;

create table dbo.sj_fybj_grxx (
    grid text not null,
    yhid text,
    xm text,
    xb text,
    sfz_lx text,
    sfz_hm text,
    csrq timestamp,
    hjfl text,
    whcd text,
    gj text,
    mz text,
    hkdz_dqid text,
    hkdz_arrdqid text,
    hkdz_dqfhmc text,
    hkdz_mx text,
    jtzz_dqid text,
    jtzz_arrdqid text,
    jtzz_dqfhmc text,
    jtzz_mx text,
    bz text,
    dwid text,
    zt smallint,
    last_modified timestamp,
    primary key (grid)
);
create table dbo.sj_fybj_grxx_ar (like dbo.sj_fybj_grxx including all, fn_grid text, fn_gx text);
create table dbo.sj_ylfn_jbzl (
    daid text not null,
    yhid text,
    grid text,
    dqnl smallint,
    lxdh text,
    glrq timestamp,
    gldwid text,
    gldwmc text,
    glrid text,
    glr text,
    stateinfo text,
    ja smallint,
    ja_rq timestamp,
    ja_yy text,
    zc smallint,
    zc_rq timestamp,
    zc_sm text,
    dwid text,
    zt smallint,
    last_modified timestamp,
    primary key (daid)
);
create table dbo.sj_ylfn_sfb (
    sjid text not null,
    yhid text,
    dyb text,
    dybid text,
    sfrq timestamp,
    yyrq timestamp,
    sffs text,
    sfsm text,
    sfyyid text,
    sfyy text,
    sfysid text,
    sfys text,
    yqdj smallint,
    dwid text,
    zt smallint,
    last_modified timestamp,
    primary key (sjid)
);
create table dbo.sj_yqgl_jbzl (
    yqid text not null,
    yhid text,
    grid text,
    daid text,
    yqbh text,
    xm text,
    lxdh text,
    yc smallint,
    cc smallint,
    mcyj timestamp,
    ycq timestamp,
    hyjh text,
    jhw_bl smallint,
    gwyq smallint,
    djfs text,
    rsfs text,
    yxjdyyid text,
    yxjdyy text,
    jd smallint,
    jdrq timestamp,
    jdyy text,
    jdysid text,
    jdys text,
    djjgid text,
    djjgmc text,
    djrid text,
    djr text,
    djrq timestamp,
    gl_zz smallint,
    gl_zzrq timestamp,
    gl_zzsm text,
    gl_zzrid text,
    gl_zzr text,
    dwid text,
    zt smallint,
    last_modified timestamp,
    primary key (yqid)
);
create table dbo.sj_yqgl_sfb (
    sjid text not null,
    yhid text,
    dyb text,
    dybid text,
    yqgl text,
    sfrq timestamp,
    yz text,
    yz2 smallint,
    sffs text,
    sfsm text,
    sfyyid text,
    sfyy text,
    sfysid text,
    sfys text,
    dwid text,
    zt smallint,
    last_modified timestamp,
    primary key (sjid)
);
create table dbo.sj_fybj_yytz (
    yyid text not null,
    yhid text,
    dyb text,
    dybid text,
    daid text,
    yyfl text,
    yyrq timestamp,
    yyrq_sj text,
    yyrq_xqi integer,
    yyrq_jgts integer,
    yyrq_sd text,
    yyrq_sd_unit text,
    yylr text,
    xxtx smallint,
    dwid text,
    zt smallint,
    last_modified timestamp,
    primary key (yyid)
);
create table dbo.sj_fybj_zdjl (
    sjid text not null,
    yhid text,
    dyb text,
    dybid text,
    type text,
    czsj timestamp,
    czjgid text,
    czjgmc text,
    czrid text,
    czr text,
    czsm text,
    bzsm text,
    js_dwid text,
    js_dwmc text,
    js_qr smallint,
    js_qrrid text,
    js_qrr text,
    js_qrsj timestamp,
    js_sm text,
    js_success smallint,
    zt smallint,
    last_modified timestamp,
    primary key (sjid)
);
create table dbo.sj_fybj_tzxx (
    tzid text not null,
    yhid text,
    dyb text,
    dybid text,
    fsdwid text,
    fsdwmc text,
    fsryid text,
    fsryxm text,
    jsdwid text,
    jsdwmc text,
    xxtitle text,
    xxlr text,
    xxlx text,
    fsrq timestamp,
    yxq timestamp,
    dwid text,
    zt smallint,
    last_modified timestamp,
    primary key (tzid)
);
create table dbo.sj_fybj_tzxx_yd (
    tzid text not null,
    ryid text not null,
    yhid text,
    yd smallint,
    yd_rq timestamp,
    yd_bz text,
    zt smallint,
    last_modified timestamp,
    primary key (tzid, ryid)
);
create table dbo.sj_photo_sfdj (
    sjid text not null,
    yhid text,
    dyb text,
    dybid text,
    url text,
    cjrq timestamp,
    cjrid text,
    cjr text,
    dwid text,
    zt smallint,
    last_modified timestamp,
    primary key (sjid)
);
create table dbo.sj_ycf_jbzl (
    ycfid text not null,
    yhid text,
    grid text,
    xm text,
    sfz_hm text,
    mcyj timestamp,
    ycq timestamp,
    zt smallint,
    primary key (ycfid)
);
create table dbo.sj_wz_kcb (
    kcid text not null,
    yhid text,
    wzmc text,
    sl integer,
    dwid text,
    zt smallint,
    last_modified timestamp,
    primary key (kcid)
);
create table dbo.sj_wz_ff (
    ffid text not null,
    yhid text,
    kcid text,
    wzmc text,
    sl integer,
    ffdx text,
    ffdxlx text,
    xb text,
    dyb text,
    dybid text,
    grid text,
    xm text,
    sfz_hm text,
    lxdh text,
    fflx text,
    ff_lx_bfyy text,
    ff_bz text,
    ffrq timestamp,
    ffrid text,
    ffr text,
    dwid text,
    zt smallint,
    last_modified timestamp,
    primary key (ffid)
);
create table dbo.sj_wz_ffsf (
    sjid text not null,
    yhid text,
    sfbid text,
    grid text,
    dyb text,
    dybid text,
    sffs text,
    sfsm text,
    sfrq timestamp,
    sfrid text,
    sfr text,
    dwid text,
    zt smallint,
    last_modified timestamp,
    primary key (sjid)
);
create table dbo.dm_xtgl_xzdq (
    dqid text not null,
    arrdqid text,
    dqmc text,
    dqfhmc text,
    primary key (dqid)
);
create table dbo.dm_xtgl_dwdm (
    dwid text not null,
    yhid text,
    mc text,
    dqid text,
    primary key (dwid)
);
create table dbo.dm_xtgl_dw_rydm (
    ryid text not null,
    yhid text,
    dwid text,
    xm text,
    gndm text,
    primary key (ryid)
);
create table dbo.loginczy (
    czyid text not null,
    ksid text,
    yhid text,
    dwid text,
    dwmc text,
    ryid text,
    xm text,
    czyjb integer,
    dqid text,
    primary key (czyid)
);

-- What nobody outside the code sees: permissions, the operation log, the exception log.
create table dbo.xt_czyqx (czyid text not null, bm text not null, qx text not null, primary key (czyid, bm, qx));
create table dbo.rz_czrz (rzid serial primary key, bm text, jlid text, czfs text, czsm text, czyid text, czrq timestamp, nr text);
create table dbo.rz_excption (rzid serial primary key, ff text, xx text, czyid text, rq timestamp);
-- 孕产妇孕期管理: gl=1 while the pregnancy is under management.
create table dbo.sj_ycf_yqgl (yqglid text primary key, grid text, gl smallint);

-- The lists' views: the record joined to its person, without soft-deleted rows (zt=1).
create view dbo.vw_ylfn_jbzl_cx as
    select jbzl.*, grxx.xm, grxx.xb, grxx.sfz_lx, grxx.sfz_hm, grxx.csrq, grxx.hkdz_dqid, grxx.hkdz_arrdqid, grxx.hkdz_dqfhmc, grxx.hkdz_mx,
        grxx.jtzz_dqid, grxx.jtzz_arrdqid, grxx.jtzz_dqfhmc, grxx.jtzz_mx
    from dbo.sj_ylfn_jbzl jbzl inner join dbo.sj_fybj_grxx grxx on grxx.grid = jbzl.grid where jbzl.zt = 0;
create view dbo.vw_ylfn_sfb_cx as
    select sfb.*, jbzl.grid, jbzl.lxdh, jbzl.gldwid, jbzl.gldwmc, grxx.xm, grxx.sfz_hm, grxx.csrq, grxx.hkdz_dqid, grxx.hkdz_dqfhmc,
        grxx.jtzz_dqid, grxx.jtzz_dqfhmc
    from dbo.sj_ylfn_sfb sfb inner join dbo.sj_ylfn_jbzl jbzl on jbzl.daid = sfb.dybid inner join dbo.sj_fybj_grxx grxx on grxx.grid = jbzl.grid
    where sfb.zt = 0 and jbzl.zt = 0;
create view dbo.vw_yqgl_jbzl_cx as
    select yqgl.*, grxx.xb, grxx.sfz_lx, grxx.sfz_hm, grxx.csrq, grxx.hkdz_dqid, grxx.hkdz_arrdqid, grxx.hkdz_dqfhmc, grxx.hkdz_mx,
        grxx.jtzz_dqid, grxx.jtzz_arrdqid, grxx.jtzz_dqfhmc, grxx.jtzz_mx
    from dbo.sj_yqgl_jbzl yqgl inner join dbo.sj_fybj_grxx grxx on grxx.grid = yqgl.grid where yqgl.zt = 0;
create view dbo.vw_yqgl_sfb_cx as
    select sfb.*, yqgl.grid, yqgl.yqbh, yqgl.xm, yqgl.lxdh, grxx.sfz_hm, grxx.csrq, grxx.hkdz_dqid, grxx.hkdz_dqfhmc, grxx.jtzz_dqid, grxx.jtzz_dqfhmc
    from dbo.sj_yqgl_sfb sfb inner join dbo.sj_yqgl_jbzl yqgl on yqgl.yqid = sfb.dybid inner join dbo.sj_fybj_grxx grxx on grxx.grid = yqgl.grid
    where sfb.zt = 0 and yqgl.zt = 0;

-- The statistics procedures (the DbHelper stand-in turns "exec name 'a',.." into a call). Dates come
-- as 'yyyy-MM-dd' text; an empty one leaves that end of the period open.
create function dbo.in_period(d timestamp, p_start text, p_end text) returns boolean language sql immutable as $$
    select d >= coalesce(nullif(p_start, '')::date, '-infinity') and d < coalesce(nullif(p_end, '')::date + 1, 'infinity') $$;

-- 育龄妇女统计: records made (jds) and closed (jas) in the period, of the area whose full name starts
-- with p_dqfhmc (household address when p_dz is 'hkd', else current address); a row per unit, or per
-- area when p_type is 'dq'.
create function dbo.proc_ylfn_tjfx(p_type text, p_start text, p_end text, p_dqfhmc text, p_dz text)
returns table (mc text, jds integer, jas integer) language sql stable as $$
    select case when p_type = 'dq' then dz else gldwmc end,
        count(*) filter (where dbo.in_period(glrq, p_start, p_end))::integer,
        count(*) filter (where ja = 1 and dbo.in_period(ja_rq, p_start, p_end))::integer
    from (select v.*, case when p_dz = 'hkd' then v.hkdz_dqfhmc else v.jtzz_dqfhmc end dz from dbo.vw_ylfn_jbzl_cx v) v
    where dz like p_dqfhmc || '%'
    group by 1 order by 1 $$;

-- 孕情筛查统计: screenings registered (djs) and stopped (zzs) in the period, as proc_ylfn_tjfx.
create function dbo.proc_yqsc_tjfx(p_type text, p_start text, p_end text, p_dqfhmc text, p_dz text)
returns table (mc text, djs integer, zzs integer) language sql stable as $$
    select case when p_type = 'dq' then dz else djjgmc end,
        count(*) filter (where dbo.in_period(djrq, p_start, p_end))::integer,
        count(*) filter (where gl_zz = 1 and dbo.in_period(gl_zzrq, p_start, p_end))::integer
    from (select v.*, case when p_dz = 'hkd' then v.hkdz_dqfhmc else v.jtzz_dqfhmc end dz from dbo.vw_yqgl_jbzl_cx v) v
    where dz like p_dqfhmc || '%'
    group by 1 order by 1 $$;

-- 首页: the records of the current address under area prefix p_dqid, or of unit p_jgid, made in the
-- period; mode sjfx: per month, made (jds) and closed (jas); nl: one row, by age band; dq: per
-- area, made (jdrs); tzxxmsgdata and tzxxtipsdata: the unread notices (msg, tips) addressed to p_ryid.
-- Each mode fills its own columns and leaves the others null.
create function dbo.proc_ylfn_zx_data(p_mode text, p_start text, p_end text, p_ryid text, p_dqid text, p_jgid text)
returns table (month text, jds integer, jas integer, nl_15_rs integer, nl_18_rs integer, nl_20_rs integer, nl_30_rs integer,
    nl_40_rs integer, nl_45_rs integer, nl_50_rs integer, dq text, jdrs integer,
    tzid text, xxlx text, xxtitle text, xxlr text, fsdwmc text, fsryxm text, fsrq timestamp, dybid text)
language sql stable as $$
    with r as (select v.*, coalesce(date_part('year', age(localtimestamp, v.csrq))::integer, v.dqnl) nl from dbo.vw_ylfn_jbzl_cx v
        where v.jtzz_dqid like p_dqid || '%' and (p_jgid = '' or v.gldwid = p_jgid)),
    m as (select to_char(glrq, 'YYYY-MM') as month, 1 as jd, 0 as ja from r where dbo.in_period(glrq, p_start, p_end)
        union all select to_char(ja_rq, 'YYYY-MM'), 0, 1 from r where ja = 1 and dbo.in_period(ja_rq, p_start, p_end))
    select month, sum(jd)::integer, sum(ja)::integer, null::integer, null::integer, null::integer, null::integer, null::integer,
        null::integer, null::integer, null::text, null::integer, null::text, null::text, null::text, null::text, null::text,
        null::text, null::timestamp, null::text from m where p_mode = 'sjfx' group by month
    union all
    select null, null, null, count(*) filter (where nl between 15 and 17)::integer, count(*) filter (where nl between 18 and 19)::integer,
        count(*) filter (where nl between 20 and 29)::integer, count(*) filter (where nl between 30 and 39)::integer,
        count(*) filter (where nl between 40 and 44)::integer, count(*) filter (where nl between 45 and 49)::integer,
        count(*) filter (where nl between 50 and 64)::integer, null, null, null, null, null, null, null, null, null, null
    from r where dbo.in_period(glrq, p_start, p_end) having p_mode = 'nl'
    union all
    select null, null, null, null, null, null, null, null, null, null, coalesce(dq.dqmc, r.jtzz_dqfhmc), count(*)::integer,
        null, null, null, null, null, null, null, null
    from r left join dbo.dm_xtgl_xzdq dq on dq.dqid = r.jtzz_dqid where p_mode = 'dq' and dbo.in_period(glrq, p_start, p_end)
    group by coalesce(dq.dqmc, r.jtzz_dqfhmc)
    union all
    select null, null, null, null, null, null, null, null, null, null, null, null,
        t.tzid, t.xxlx, t.xxtitle, t.xxlr, t.fsdwmc, t.fsryxm, t.fsrq, t.dybid
    from dbo.sj_fybj_tzxx t inner join dbo.sj_fybj_tzxx_yd yd on yd.tzid = t.tzid
    where p_mode in ('tzxxmsgdata', 'tzxxtipsdata') and t.xxlx = substr(p_mode, 5, length(p_mode) - 8)
        and yd.ryid = p_ryid and yd.yd = 0 and yd.zt = 0 and t.zt = 0
    order by 1, 11, 19 desc $$;
