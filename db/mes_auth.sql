-- Tables of mes_auth that the code reads by raw SQL: only the columns it reads.
-- Load: mariadb -h127.0.0.1 -uone -pone -e "create database if not exists mes_auth" && mariadb -h127.0.0.1 -uone -pone mes_auth < db/mes_auth.sql

-- Read by the sync client (MesSync.Client); a table that stands above gets the columns it lacks.

CREATE TABLE IF NOT EXISTS `df_user` (`username` varchar(191));
ALTER TABLE `df_user`
  ADD COLUMN IF NOT EXISTS `username` varchar(191),
  ADD COLUMN IF NOT EXISTS `nickname` varchar(191),
  ADD COLUMN IF NOT EXISTS `pwd` varchar(191),
  ADD COLUMN IF NOT EXISTS `shift_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `isactive` int,
  ADD COLUMN IF NOT EXISTS `area_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `station_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `wks_id` varchar(191),
  ADD COLUMN IF NOT EXISTS `erp_id` bigint;

-- Read by the report web API (MesReport.Api): login and its menus.

CREATE TABLE IF NOT EXISTS `config_userrole` (`username` varchar(191));
ALTER TABLE `config_userrole`
  ADD COLUMN IF NOT EXISTS `username` varchar(191),
  ADD COLUMN IF NOT EXISTS `role_id` int;

CREATE TABLE IF NOT EXISTS `ReportRoleMenu` (`RoleId` int);
ALTER TABLE `ReportRoleMenu`
  ADD COLUMN IF NOT EXISTS `RoleId` int,
  ADD COLUMN IF NOT EXISTS `MenuId` int;

CREATE TABLE IF NOT EXISTS `ReportMenu` (`Id` int auto_increment primary key);
ALTER TABLE `ReportMenu`
  ADD COLUMN IF NOT EXISTS `Id` int auto_increment primary key,
  ADD COLUMN IF NOT EXISTS `Path` varchar(191),
  ADD COLUMN IF NOT EXISTS `Status` int;
