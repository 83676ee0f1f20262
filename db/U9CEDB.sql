-- Views of the Peldanor U9 ERP (U9CEDB, SQL Server) that 004's Peldanor.ErpSource reads by raw SQL: only the columns it reads.
-- Stand-in for that ERP database: a MariaDB store reached through the setting peldanor-erp-source.
-- Load: mariadb -h127.0.0.1 -uone -pone -e "create database if not exists U9CEDB" && mariadb -h127.0.0.1 -uone -pone U9CEDB < db/U9CEDB.sql

CREATE TABLE IF NOT EXISTS `cust_organization` (
  `id` bigint,
  `code` varchar(191)
);

CREATE TABLE IF NOT EXISTS `cust_warehouse` (
  `id` bigint,
  `name` varchar(191),
  `org` bigint
);

CREATE TABLE IF NOT EXISTS `cust_bin` (
  `bin` bigint,
  `binname` varchar(191),
  `warehouse` bigint
);
