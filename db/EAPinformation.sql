-- Tables of EAPinformation that the code reads by raw SQL: only the columns it reads.
-- Load: mariadb -h127.0.0.1 -uone -pone -e "create database if not exists EAPinformation" && mariadb -h127.0.0.1 -uone -pone EAPinformation < db/EAPinformation.sql

-- Read by the sync client (MesSync.Client); a table that stands above gets the columns it lacks.

CREATE TABLE IF NOT EXISTS `LaminatorData` (`LotNumber` varchar(191));
ALTER TABLE `LaminatorData`
  ADD COLUMN IF NOT EXISTS `LotNumber` varchar(191),
  ADD COLUMN IF NOT EXISTS `Position` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureSettingValue` varchar(191),
  ADD COLUMN IF NOT EXISTS `LaminateTimeValue` varchar(191),
  ADD COLUMN IF NOT EXISTS `AerationTimeValue` varchar(191),
  ADD COLUMN IF NOT EXISTS `VacuumTimeValue` varchar(191),
  ADD COLUMN IF NOT EXISTS `UpVacuumDelayTime` varchar(191),
  ADD COLUMN IF NOT EXISTS `Pressure1DelayValue` varchar(191),
  ADD COLUMN IF NOT EXISTS `Pressure1SettingValue` varchar(191),
  ADD COLUMN IF NOT EXISTS `Pressure2DelayValue` varchar(191),
  ADD COLUMN IF NOT EXISTS `Pressure2SettingValue` varchar(191),
  ADD COLUMN IF NOT EXISTS `Pressure3DelayValue` varchar(191),
  ADD COLUMN IF NOT EXISTS `Pressure3SettingValue` varchar(191);

-- 串焊机状态时长 (MesReport.Api LaminatorDal.GetStringerReportNew, sp_stringer): seconds (TotalTime) a stringer (Name) spent in a status, per statistics time.
CREATE TABLE IF NOT EXISTS `StringerStatistics` (`Name` varchar(191), `Status` int, `TotalTime` decimal(18,4), `StatisticsTime` datetime);

-- 叠片机状态时长 (sp_laminator), kept like StringerStatistics: Name is the laminator's scanner_id (mes_main.df_laminate_config).
CREATE TABLE IF NOT EXISTS `LaminatorStatistics` (`Name` varchar(191), `Status` int, `TotalTime` decimal(18,4), `StatisticsTime` datetime);

-- 串焊统计 (MesReport.Api LaminatorDal.GetStringerReport: GetStringerFaultRateOld status 3, GetStringerUseRateOld status 1): per stringer (code) and status, the seconds in it between the two times (total) and their share of the stringer's seconds (rate).
CREATE OR REPLACE PROCEDURE `sp_stringer` (IN p_bt varchar(50), IN p_et varchar(50))
SELECT s.Name AS code, s.Status AS status, sum(s.TotalTime) AS total
  , ifnull(sum(s.TotalTime) / nullif((SELECT sum(a.TotalTime) FROM StringerStatistics a WHERE a.Name = s.Name AND a.StatisticsTime >= p_bt AND a.StatisticsTime <= p_et), 0), 0) AS rate
FROM StringerStatistics s
WHERE s.StatisticsTime >= p_bt AND s.StatisticsTime <= p_et
GROUP BY s.Name, s.Status;

-- 叠片统计 (MesReport.Api LaminatorDal.GetLaminatorReport: GetFaultRate status 3): per laminator (code) and status, the seconds in it between the two times (total) and their share of the laminator's seconds (rate).
CREATE OR REPLACE PROCEDURE `sp_laminator` (IN p_bt varchar(50), IN p_et varchar(50))
SELECT s.Name AS code, s.Status AS status, sum(s.TotalTime) AS total
  , ifnull(sum(s.TotalTime) / nullif((SELECT sum(a.TotalTime) FROM LaminatorStatistics a WHERE a.Name = s.Name AND a.StatisticsTime >= p_bt AND a.StatisticsTime <= p_et), 0), 0) AS rate
FROM LaminatorStatistics s
WHERE s.StatisticsTime >= p_bt AND s.StatisticsTime <= p_et
GROUP BY s.Name, s.Status;

-- MesReport.Api HomeBoardDal: stringer readings (total and bad strings per machine name).
CREATE TABLE IF NOT EXISTS `IIoT_XNStringerReadData` (`Name` varchar(191), `TotalString` int, `BadNumber` int, `ReadTime` datetime);
