-- Tables of mes_group that the code reads by raw SQL: only the columns it reads.
-- Load: mariadb -h127.0.0.1 -uone -pone -e "create database if not exists mes_group" && mariadb -h127.0.0.1 -uone -pone mes_group < db/mes_group.sql

-- Read by the sync client (009_OneMesSync); a table that stands above gets the columns it lacks.

CREATE TABLE IF NOT EXISTS `common_api_server` (`_key` varchar(191));
ALTER TABLE `common_api_server`
  ADD COLUMN IF NOT EXISTS `_key` varchar(191),
  ADD COLUMN IF NOT EXISTS `func` varchar(191),
  ADD COLUMN IF NOT EXISTS `lucid` varchar(191),
  ADD COLUMN IF NOT EXISTS `stamp` bigint,
  ADD COLUMN IF NOT EXISTS `request` longtext,
  ADD COLUMN IF NOT EXISTS `existattr` int;
