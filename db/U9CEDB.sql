-- Views of the Peldanor U9 ERP (U9CEDB, SQL Server) that OneMesGroup's Peldanor.ErpSource reads by raw SQL: only the columns it reads.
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
ALTER TABLE `cust_warehouse`
  ADD COLUMN IF NOT EXISTS `code` varchar(191);

CREATE TABLE IF NOT EXISTS `cust_bin` (
  `bin` bigint,
  `binname` varchar(191),
  `warehouse` bigint
);
ALTER TABLE `cust_bin`
  ADD COLUMN IF NOT EXISTS `bincode` varchar(191);

-- Read by OneMesGroup's Peldanor.ErpService for MesGroup.Api's MES controller: salesmen and stock-in types (ListErpSalesman, ListErpStockInType),
-- the stock-in of finished pallets (CallErpStockIn) and the return of materials (CallErpReturnMaterial).

CREATE TABLE IF NOT EXISTS `cust_operators` (
  `id` bigint,
  `code` varchar(191),
  `name` varchar(191),
  `org` bigint,
  `Dept_Id` bigint
);

CREATE TABLE IF NOT EXISTS `cust_department` (
  `id` bigint,
  `code` varchar(191)
);

CREATE TABLE IF NOT EXISTS `cust_rcvrptdoctype` (
  `id` bigint,
  `code` varchar(191),
  `name` varchar(191),
  `org` bigint
);

CREATE TABLE IF NOT EXISTS `cust_enum` (
  `evalue` bigint,
  `ename` varchar(191),
  `etypename` varchar(191)
);

CREATE TABLE IF NOT EXISTS `cust_mes_mo` (
  `mo_id` bigint,
  `org` bigint,
  `docno` varchar(191),
  `ownerorg` bigint,
  `itemmaster_id` bigint,
  `itemmaster_code` varchar(191)
);

CREATE TABLE IF NOT EXISTS `CUST_MES_ItemMaster` (
  `ID` bigint,
  `LotValidDate` int
);

CREATE TABLE IF NOT EXISTS `CUST_MaterialDeliveryDocType` (
  `ID` bigint,
  `Code` varchar(191),
  `Name` varchar(191),
  `org` bigint
);

CREATE TABLE IF NOT EXISTS `CUST_MES_MaterialDeliveryDoc` (
  `MODocNo` bigint,
  `LotNo` varchar(191),
  `LotMaster` bigint,
  `ItemInfo` bigint,
  `IssueQty` varchar(191),
  `SupplyWh` bigint,
  `Bin` bigint,
  `MOPick` bigint,
  `ModifiedOn` varchar(191)
);
