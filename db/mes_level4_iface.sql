-- Tables of the level-4 interface (mes_level4_iface) that the code reads by raw SQL: only the columns it reads.
-- Load: mariadb -h127.0.0.1 -uone -pone -e "create database if not exists mes_level4_iface" && mariadb -h127.0.0.1 -uone -pone mes_level4_iface < db/mes_level4_iface.sql

CREATE TABLE IF NOT EXISTS `master_supplier` (
  `supplier_code` varchar(191),
  `descriptions` varchar(191)
);
ALTER TABLE `master_supplier`
  ADD COLUMN IF NOT EXISTS `active_flag` int,
  ADD COLUMN IF NOT EXISTS `v_flag_abglue` int,
  ADD COLUMN IF NOT EXISTS `v_flag_bks` int,
  ADD COLUMN IF NOT EXISTS `v_flag_cell` int,
  ADD COLUMN IF NOT EXISTS `v_flag_eva` int,
  ADD COLUMN IF NOT EXISTS `v_flag_frame` int,
  ADD COLUMN IF NOT EXISTS `v_flag_frameglue` int,
  ADD COLUMN IF NOT EXISTS `v_flag_glass` int,
  ADD COLUMN IF NOT EXISTS `v_flag_glue` int,
  ADD COLUMN IF NOT EXISTS `v_flag_huiliu` int,
  ADD COLUMN IF NOT EXISTS `v_flag_hulian` int,
  ADD COLUMN IF NOT EXISTS `v_flag_isolatingbar` int,
  ADD COLUMN IF NOT EXISTS `v_flag_jbox` int,
  ADD COLUMN IF NOT EXISTS `v_flag_jboxglue` int,
  ADD COLUMN IF NOT EXISTS `v_flag_solder` int;

-- Read by the sync client (MesSync.Client).

CREATE TABLE IF NOT EXISTS `master_part` (`bom_part_nbr` varchar(191));
ALTER TABLE `master_part`
  ADD COLUMN IF NOT EXISTS `bom_part_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `part_type` varchar(191),
  ADD COLUMN IF NOT EXISTS `descriptions` varchar(191),
  ADD COLUMN IF NOT EXISTS `active_flag` int,
  ADD COLUMN IF NOT EXISTS `CreateTime` datetime,
  ADD COLUMN IF NOT EXISTS `stamp` bigint;

CREATE TABLE IF NOT EXISTS `df_part_attr` (`part_type` varchar(191));
ALTER TABLE `df_part_attr`
  ADD COLUMN IF NOT EXISTS `part_type` varchar(191),
  ADD COLUMN IF NOT EXISTS `descriptions` varchar(191),
  ADD COLUMN IF NOT EXISTS `attr_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `attr_name` varchar(191),
  ADD COLUMN IF NOT EXISTS `active_flag` int;

-- MesReport.Api reports: part types by name.
CREATE TABLE IF NOT EXISTS `df_part_type` (`part_type` varchar(191), `descriptions` varchar(191), `active_flag` int);

CREATE TABLE IF NOT EXISTS `customers` (`cust_id` varchar(191), `cust_desc` varchar(191));
