-- Tables of the laminator database (GalvevexLaminator) that the code reads by raw SQL: only the columns it reads.
-- Load: mariadb -h127.0.0.1 -uone -pone -e "create database if not exists GalvevexLaminator" && mariadb -h127.0.0.1 -uone -pone GalvevexLaminator < db/GalvevexLaminator.sql

CREATE TABLE IF NOT EXISTS `AlarmCode` (
  `Code` varchar(191),
  `Name` varchar(191),
  `Message` varchar(191)
);

CREATE TABLE IF NOT EXISTS `EquipmentAlarm` (
  `ID` int,
  `EquipmentCode` varchar(191),
  `AlarmCode` varchar(191),
  `AlarmTime` datetime,
  `IsHandled` int,
  `HandleTime` datetime
);

CREATE TABLE IF NOT EXISTS `LaminatorData` (
  `ID` bigint,
  `LotNumber` varchar(191),
  `EquipmentCode` varchar(191),
  `Cavity` varchar(191),
  `CavityNo` varchar(191),
  `LaminatePhase` varchar(191),
  `IsCompleted` int,
  `PhaseTime` datetime,
  `CompleteTime` datetime,
  `CreateTime` datetime,
  `EditTime` datetime,
  `LoadTime` datetime,
  `IsDefault` int,
  `HotFurnaceTemperature` varchar(191),
  `AerationTimeValue` varchar(191),
  `AverageTemperature` varchar(191),
  `DownPressureValue` varchar(191),
  `DownVacuumPSGValue` varchar(191),
  `DownVacuumValue` varchar(191),
  `Editor` varchar(191),
  `LaminateTimeValue` varchar(191),
  `Position` varchar(191),
  `Pressure1DelayValue` varchar(191),
  `Pressure1SettingValue` varchar(191),
  `Pressure2DelayValue` varchar(191),
  `Pressure2SettingValue` varchar(191),
  `Pressure3DelayValue` varchar(191),
  `Pressure3SettingValue` varchar(191),
  `ProductSize` varchar(191),
  `RouteOperationName` varchar(191),
  `TemperatureSettingValue` varchar(191),
  `ThimbleTimeValue` varchar(191),
  `UpPressureValue` varchar(191),
  `UpVacuumDelayTime` varchar(191),
  `UpVacuumValue` varchar(191),
  `VacuumTimeValue` varchar(191),
  `VacuumTimeMinValue` varchar(191),
  `Pressure1DelayminValue` varchar(191),
  `Pressure2DelayminValue` varchar(191),
  `Pressure3DelayminValue` varchar(191)
);

CREATE TABLE IF NOT EXISTS `LaminatorRealData` (
  `EquipmentCode` varchar(191),
  `Cavity` varchar(191),
  `Status` varchar(191),
  `PhaseTime` datetime,
  `LaminateTimeValue` varchar(191),
  `TemperatureSettingValue` varchar(191),
  `HotFurnaceTemperature` varchar(191),
  `VacuumTimeValue` varchar(191),
  `Pressure1SettingValue` varchar(191),
  `Pressure2SettingValue` varchar(191),
  `Pressure3SettingValue` varchar(191)
);

CREATE TABLE IF NOT EXISTS `Shift` (
  `ShiftValue` varchar(191),
  `StartTime` varchar(191),
  `EndTime` varchar(191),
  `IsOverday` varchar(191)
);

CREATE TABLE IF NOT EXISTS `LaminatorHistoryData` (
  `EquipmentCode` varchar(191),
  `Cavity` varchar(191),
  `Status` varchar(191),
  `CreateTime` datetime
);

CREATE TABLE IF NOT EXISTS `Device` (
  `Code` varchar(191),
  `Wks` varchar(191)
);
