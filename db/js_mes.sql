-- Tables of the MES MySQL store (js_mes, the mymesModel context) that the code reads by raw SQL: only the columns it reads.
-- Load: mariadb -h127.0.0.1 -uone -pone -e "create database if not exists js_mes" && mariadb -h127.0.0.1 -uone -pone js_mes < db/js_mes.sql

-- Read by the report web API (MesReport.Api); a table that stands above gets the columns it lacks.

CREATE TABLE IF NOT EXISTS `rt_worksite_common` (`module_id` varchar(191));
ALTER TABLE `rt_worksite_common`
  ADD COLUMN IF NOT EXISTS `module_id` varchar(191),
  ADD COLUMN IF NOT EXISTS `create_time` datetime,
  ADD COLUMN IF NOT EXISTS `workshop` varchar(191),
  ADD COLUMN IF NOT EXISTS `worksite` varchar(191);

CREATE TABLE IF NOT EXISTS `rt_worksite_laminateqc` (`module_id` varchar(191));
ALTER TABLE `rt_worksite_laminateqc`
  ADD COLUMN IF NOT EXISTS `module_id` varchar(191),
  ADD COLUMN IF NOT EXISTS `create_time` datetime,
  ADD COLUMN IF NOT EXISTS `workshop` varchar(191);

CREATE TABLE IF NOT EXISTS `rt_mid_flash` (`Module_ID` varchar(191));
ALTER TABLE `rt_mid_flash`
  ADD COLUMN IF NOT EXISTS `Module_ID` varchar(191),
  ADD COLUMN IF NOT EXISTS `TEST_DATETIME` datetime,
  ADD COLUMN IF NOT EXISTS `PMAX` double,
  ADD COLUMN IF NOT EXISTS `workshop` varchar(191);

CREATE TABLE IF NOT EXISTS `df_config_condition_linkage` (`LINKDESCRIPTION` varchar(191));
ALTER TABLE `df_config_condition_linkage`
  ADD COLUMN IF NOT EXISTS `LINKDESCRIPTION` varchar(191),
  ADD COLUMN IF NOT EXISTS `PRIDISPLAYNAME` varchar(191),
  ADD COLUMN IF NOT EXISTS `PRISOURCENAME` varchar(191),
  ADD COLUMN IF NOT EXISTS `State` varchar(191);

-- MesReport.Api reports: worksites (DropDownListDal.worksiteL6) and sale-order completion (Order.Qbdd: work orders, packed modules, lots).
CREATE TABLE IF NOT EXISTS `df_worksite_list` (`wroksite_id` varchar(191), `desc` varchar(191), `worksite_seq` int, `query_sql` varchar(191));
CREATE TABLE IF NOT EXISTS `df_wo_info` (`workorder_id` varchar(191), `sale_order` varchar(191), `customer` varchar(191), `qty` int, `Create_Date` datetime, `State` varchar(191));
CREATE TABLE IF NOT EXISTS `rt_mid_packing` (`WorkOrder_ID` varchar(191), `Module_ID` varchar(191), `Module_Grade` varchar(191));
CREATE TABLE IF NOT EXISTS `lotbasis` (`module_id` varchar(191), `sale_order` varchar(191), `status` varchar(191));
