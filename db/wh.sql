-- Tables of wh that the code reads by raw SQL: only the columns it reads.
-- Load: mariadb -h127.0.0.1 -uone -pone -e "create database if not exists wh" && mariadb -h127.0.0.1 -uone -pone wh < db/wh.sql

-- Read by the sync client (MesSync.Client).

CREATE TABLE IF NOT EXISTS `tstock` (`id` bigint AUTO_INCREMENT PRIMARY KEY);
ALTER TABLE `tstock`
  ADD COLUMN IF NOT EXISTS `name` varchar(191),
  ADD COLUMN IF NOT EXISTS `status` int DEFAULT 1,
  ADD COLUMN IF NOT EXISTS `type` varchar(191),
  ADD COLUMN IF NOT EXISTS `area` varchar(191),
  ADD COLUMN IF NOT EXISTS `person` varchar(191),
  ADD COLUMN IF NOT EXISTS `phone` varchar(191),
  ADD COLUMN IF NOT EXISTS `address` varchar(191),
  ADD COLUMN IF NOT EXISTS `remark` varchar(191);

CREATE TABLE IF NOT EXISTS `tstoragelocation` (`id` bigint AUTO_INCREMENT PRIMARY KEY);
ALTER TABLE `tstoragelocation`
  ADD COLUMN IF NOT EXISTS `stockid` bigint,
  ADD COLUMN IF NOT EXISTS `locationname` varchar(191),
  ADD COLUMN IF NOT EXISTS `status` int,
  ADD COLUMN IF NOT EXISTS `deleted` int,
  ADD COLUMN IF NOT EXISTS `slarea` int,
  ADD COLUMN IF NOT EXISTS `changeuserid` varchar(191);

CREATE TABLE IF NOT EXISTS `tlocationcondition` (`storagelocationid` bigint);
ALTER TABLE `tlocationcondition`
  ADD COLUMN IF NOT EXISTS `createtime` datetime,
  ADD COLUMN IF NOT EXISTS `status` varchar(191),
  ADD COLUMN IF NOT EXISTS `color` varchar(191),
  ADD COLUMN IF NOT EXISTS `modulespec` varchar(191),
  ADD COLUMN IF NOT EXISTS `cellqty` varchar(191),
  ADD COLUMN IF NOT EXISTS `powergrade` varchar(191),
  ADD COLUMN IF NOT EXISTS `igrade` varchar(191),
  ADD COLUMN IF NOT EXISTS `finalgrade` varchar(191),
  ADD COLUMN IF NOT EXISTS `celltype` varchar(191),
  ADD COLUMN IF NOT EXISTS `frame` varchar(191),
  ADD COLUMN IF NOT EXISTS `jbox` varchar(191),
  ADD COLUMN IF NOT EXISTS `bartype` varchar(191),
  ADD COLUMN IF NOT EXISTS `createuser` varchar(191);

CREATE TABLE IF NOT EXISTS `tstockinlog` (`id` bigint);
ALTER TABLE `tstockinlog`
  ADD COLUMN IF NOT EXISTS `id` bigint,
  ADD COLUMN IF NOT EXISTS `palletno` varchar(191),
  ADD COLUMN IF NOT EXISTS `storagelocationid` bigint,
  ADD COLUMN IF NOT EXISTS `status` int,
  ADD COLUMN IF NOT EXISTS `createuser` varchar(191),
  ADD COLUMN IF NOT EXISTS `createtime` datetime;

CREATE TABLE IF NOT EXISTS `tstockoutlog` (`id` bigint);
ALTER TABLE `tstockoutlog`
  ADD COLUMN IF NOT EXISTS `palletno` varchar(191),
  ADD COLUMN IF NOT EXISTS `stockinlogid` bigint,
  ADD COLUMN IF NOT EXISTS `stockouttype` int,
  ADD COLUMN IF NOT EXISTS `createuser` varchar(191),
  ADD COLUMN IF NOT EXISTS `createtime` datetime,
  ADD COLUMN IF NOT EXISTS `storagelocationid` bigint;

CREATE TABLE IF NOT EXISTS `tapplyidinfo` (`id` bigint);
ALTER TABLE `tapplyidinfo`
  ADD COLUMN IF NOT EXISTS `applyid` varchar(191),
  ADD COLUMN IF NOT EXISTS `area_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `createuser` varchar(191),
  ADD COLUMN IF NOT EXISTS `createtime` datetime,
  ADD COLUMN IF NOT EXISTS `status` int,
  ADD COLUMN IF NOT EXISTS `shift_type` int;

CREATE TABLE IF NOT EXISTS `tapplystoragein` (`id` bigint);
ALTER TABLE `tapplystoragein`
  ADD COLUMN IF NOT EXISTS `applyid` varchar(191),
  ADD COLUMN IF NOT EXISTS `pallet` varchar(191),
  ADD COLUMN IF NOT EXISTS `status` varchar(191);

CREATE TABLE IF NOT EXISTS `tcontainerpallet` (`id` bigint AUTO_INCREMENT PRIMARY KEY);
ALTER TABLE `tcontainerpallet`
  ADD COLUMN IF NOT EXISTS `sub_id` bigint,
  ADD COLUMN IF NOT EXISTS `palletno` varchar(191),
  ADD COLUMN IF NOT EXISTS `containerno` varchar(191),
  ADD COLUMN IF NOT EXISTS `createuser` varchar(191),
  ADD COLUMN IF NOT EXISTS `createtime` datetime,
  ADD COLUMN IF NOT EXISTS `status` int,
  ADD COLUMN IF NOT EXISTS `subid` varchar(191);

CREATE TABLE IF NOT EXISTS `tcontainer` (`id` bigint);
ALTER TABLE `tcontainer`
  ADD COLUMN IF NOT EXISTS `containerno` varchar(191),
  ADD COLUMN IF NOT EXISTS `state` varchar(191),
  ADD COLUMN IF NOT EXISTS `powergrade` varchar(191),
  ADD COLUMN IF NOT EXISTS `igrade` varchar(191),
  ADD COLUMN IF NOT EXISTS `finalgrade` varchar(191),
  ADD COLUMN IF NOT EXISTS `modulespec` varchar(191),
  ADD COLUMN IF NOT EXISTS `color` varchar(191),
  ADD COLUMN IF NOT EXISTS `celltype` varchar(191),
  ADD COLUMN IF NOT EXISTS `bartype` varchar(191),
  ADD COLUMN IF NOT EXISTS `frame` varchar(191),
  ADD COLUMN IF NOT EXISTS `jbox` varchar(191),
  ADD COLUMN IF NOT EXISTS `batchnumber` varchar(191),
  ADD COLUMN IF NOT EXISTS `billlading` varchar(191),
  ADD COLUMN IF NOT EXISTS `customno` varchar(191),
  ADD COLUMN IF NOT EXISTS `noticetime` datetime,
  ADD COLUMN IF NOT EXISTS `shipdate` datetime,
  ADD COLUMN IF NOT EXISTS `driveno` varchar(191),
  ADD COLUMN IF NOT EXISTS `driver` varchar(191),
  ADD COLUMN IF NOT EXISTS `driverphone` varchar(191),
  ADD COLUMN IF NOT EXISTS `drivertype` varchar(191),
  ADD COLUMN IF NOT EXISTS `plateno` varchar(191),
  ADD COLUMN IF NOT EXISTS `materialcompany` varchar(191),
  ADD COLUMN IF NOT EXISTS `shipmentcarton` varchar(191),
  ADD COLUMN IF NOT EXISTS `shipmentuser` varchar(191),
  ADD COLUMN IF NOT EXISTS `count` int,
  ADD COLUMN IF NOT EXISTS `shipmenttime` datetime,
  ADD COLUMN IF NOT EXISTS `cellqty` varchar(191);

-- Read by the report web API (MesReport.Api).

CREATE TABLE IF NOT EXISTS `tclosecondition` (`id` bigint auto_increment primary key);
ALTER TABLE `tclosecondition`
  ADD COLUMN IF NOT EXISTS `id` bigint auto_increment primary key,
  ADD COLUMN IF NOT EXISTS `kind` varchar(191),
  ADD COLUMN IF NOT EXISTS `power_grade` varchar(191),
  ADD COLUMN IF NOT EXISTS `current_grade` varchar(191),
  ADD COLUMN IF NOT EXISTS `color` varchar(191),
  ADD COLUMN IF NOT EXISTS `final_grade` varchar(191),
  ADD COLUMN IF NOT EXISTS `cellqty` varchar(191),
  ADD COLUMN IF NOT EXISTS `bartype` varchar(191),
  ADD COLUMN IF NOT EXISTS `module_spec` varchar(191),
  ADD COLUMN IF NOT EXISTS `createtime` datetime,
  ADD COLUMN IF NOT EXISTS `operatorr` varchar(191);

CREATE TABLE IF NOT EXISTS `tqcisenable` (`id` int);
ALTER TABLE `tqcisenable`
  ADD COLUMN IF NOT EXISTS `id` int,
  ADD COLUMN IF NOT EXISTS `isenable` varchar(5);

CREATE TABLE IF NOT EXISTS `tmovestocklog` (`id` bigint);
ALTER TABLE `tmovestocklog`
  ADD COLUMN IF NOT EXISTS `id` bigint,
  ADD COLUMN IF NOT EXISTS `pallet` varchar(191),
  ADD COLUMN IF NOT EXISTS `oldstoragelocationid` bigint,
  ADD COLUMN IF NOT EXISTS `newstoragelocationid` bigint,
  ADD COLUMN IF NOT EXISTS `createuser` varchar(191),
  ADD COLUMN IF NOT EXISTS `createtime` datetime,
  ADD COLUMN IF NOT EXISTS `remark` varchar(191);

-- MesReport.Api reports (拼柜, 出货, 库位条件, 库存申请).
CREATE TABLE IF NOT EXISTS `treturnstocklog` (`id` bigint, `pallet` varchar(191), `storagelocationid` bigint, `createuser` varchar(191), `createtime` datetime);

-- 综合直通率-包装 (MesReport.Api ComprehensiveYieldDal.ComprehensiveYield, api/ComprehensiveYield): hourly propor of N50 in the area for the current shift (mes_main's v_report_yield_hourly, v_report_shift_now).
CREATE OR REPLACE PROCEDURE `sp_ComprehensiveYield` (IN v_area_code varchar(50))
SELECT y.area_code, y.process_code, y.hour, y.propor
FROM mes_main.v_report_yield_hourly y JOIN mes_main.v_report_shift_now t ON y.hour_begin >= t.bt AND y.hour_begin < t.et
WHERE y.area_code = v_area_code AND y.process_code = 'N50'
ORDER BY y.hour_begin;

-- 综合直通率-最终产出 (MesReport.Api ComprehensiveYieldDal.ComprehensiveYieldFinalYield, api/ComprehensiveYieldFinalYield): the area's modules at N50 in the current shift, those without QC or defect, and their share (%).
CREATE OR REPLACE PROCEDURE `sp_ComprehensiveYield_finalyield` (IN v_area_code varchar(50))
SELECT y.area_code, count(*) AS qty, sum(y.ok) AS ok_qty, cast(sum(y.ok) * 100.0 / count(*) AS decimal(18, 2)) AS propor
FROM mes_main.v_report_final_yield y JOIN mes_main.v_report_shift_now t ON y.visit_date >= t.bt AND y.visit_date < t.et
WHERE y.area_code = v_area_code
GROUP BY y.area_code;

-- 综合直通率返工 (叠返, MesReport.Api ComprehensiveYieldDal.ComprehensiveYieldFoldBack, api/ComprehensiveYieldFoldBack): hourly propor of M15 in the area for the current shift.
CREATE OR REPLACE PROCEDURE `sp_ComprehensiveYield_Foldback` (IN v_area_code varchar(50))
SELECT y.area_code, y.process_code, y.hour, y.propor
FROM mes_main.v_report_yield_hourly y JOIN mes_main.v_report_shift_now t ON y.hour_begin >= t.bt AND y.hour_begin < t.et
WHERE y.area_code = v_area_code AND y.process_code = 'M15'
ORDER BY y.hour_begin;

-- 综合直通率返修 (串返, MesReport.Api ComprehensiveYieldDal.ComprehensiveYieldWeldBack, api/ComprehensiveYieldWeldBack): hourly propor of M10 in the area for the current shift.
CREATE OR REPLACE PROCEDURE `sp_ComprehensiveYield_Weldback` (IN v_area_code varchar(50))
SELECT y.area_code, y.process_code, y.hour, y.propor
FROM mes_main.v_report_yield_hourly y JOIN mes_main.v_report_shift_now t ON y.hour_begin >= t.bt AND y.hour_begin < t.et
WHERE y.area_code = v_area_code AND y.process_code = 'M10'
ORDER BY y.hour_begin;

-- MesReport.Api reports: tables and columns their queries read (warehouse details, applying shift, LCL users and their permissions, container deletions).
CREATE TABLE IF NOT EXISTS `tusers` (`UserId` int, `Username` varchar(191), `Password` varchar(191));
CREATE TABLE IF NOT EXISTS `tuserroles` (`UserId` int, `RoleId` int);
CREATE TABLE IF NOT EXISTS `trolepermissions` (`RoleId` int, `PermissionId` int);
CREATE TABLE IF NOT EXISTS `tpermission` (`PermissionId` int, `PermissionName` varchar(191));
CREATE TABLE IF NOT EXISTS `tdelcontainerlog` (`id` bigint, `pallet` varchar(191), `container` varchar(191), `createuser` varchar(191), `createtime` datetime, `remark` varchar(191));
