-- Tables of mes_report that the code reads by raw SQL (the others are its records, made by OneSources.InitMesReport): only the columns it reads.
-- Load: mariadb -h127.0.0.1 -uone -pone -e "create database if not exists mes_report" && mariadb -h127.0.0.1 -uone -pone mes_report < db/mes_report.sql

-- Read by the report web API (MesReport.Api): target capacity per workshop, line and process (WorkshopSiteCapacityDal).
CREATE TABLE IF NOT EXISTS `pc_config` (`id` int auto_increment primary key, `_key` varchar(191), `_flag` int, `WorkShop` varchar(191), `Line` varchar(191), `Working` varchar(191), `value` int, `monthTime` varchar(191));
