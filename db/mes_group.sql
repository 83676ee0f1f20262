-- Tables of mes_group that the code reads by raw SQL: only the columns it reads.
-- Load: mariadb -h127.0.0.1 -uone -pone -e "create database if not exists mes_group" && mariadb -h127.0.0.1 -uone -pone mes_group < db/mes_group.sql

-- Read by the sync client (MesSync.Client); a table that stands above gets the columns it lacks.

CREATE TABLE IF NOT EXISTS `common_api_server` (`_key` varchar(191));
ALTER TABLE `common_api_server`
  ADD COLUMN IF NOT EXISTS `_key` varchar(191),
  ADD COLUMN IF NOT EXISTS `func` varchar(191),
  ADD COLUMN IF NOT EXISTS `lucid` varchar(191),
  ADD COLUMN IF NOT EXISTS `stamp` bigint,
  ADD COLUMN IF NOT EXISTS `request` longtext,
  ADD COLUMN IF NOT EXISTS `existattr` int;

-- Read by the Account controller (ListPermission): the permissions given to a user.

CREATE TABLE IF NOT EXISTS `_account_permission` (`_key` varchar(191), `_flag` int, `_user` varchar(191), `_id` varchar(191));

-- Read by MesSync.Api's Option controller (ListOptionDefectGroup): the group's defect groups, with the columns of OneMesGroup's MesFactory.DefectGroup.

CREATE TABLE IF NOT EXISTS `defect_group` (`_key` varchar(191), `_flag` int, `_created` bigint, `_updated` bigint, `_profile` varchar(191), `enabled` bigint, `group_id` bigint, `group_desc` varchar(191));

-- Read by OneMesGroupReport's 发货通知单 under an 英利 profile: the OA's delivery notices and their lines.

CREATE TABLE IF NOT EXISTS `_oa_delivery_ord` (`_key` varchar(191), `_flag` int, `_created` bigint, `_updated` bigint, `ord_no` varchar(191), `delivery_type` int, `predict_delivery_time` varchar(191), `delivery_time` bigint, `enable` int, `source` varchar(191));

CREATE TABLE IF NOT EXISTS `_oa_delivery_ord_detail` (`_flag` int, `ord_no_key` varchar(191), `contract_party_branch` varchar(191), `onlynumber` varchar(191), `material_code` varchar(191), `discrip_tionOf_goods` varchar(191), `number` bigint, `contract_no` varchar(191), `bill_no` varchar(191), `customer` varchar(191));
