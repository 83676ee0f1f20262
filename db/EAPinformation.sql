-- Tables of EAPinformation that the code reads by raw SQL: only the columns it reads.
-- Load: mariadb -h127.0.0.1 -uone -pone -e "create database if not exists EAPinformation" && mariadb -h127.0.0.1 -uone -pone EAPinformation < db/EAPinformation.sql

-- Read by the sync client (009_OneMesSync); a table that stands above gets the columns it lacks.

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
