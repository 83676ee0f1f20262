-- Tables of the SCADA database (GalvevexSCADA) that the code reads by raw SQL: only the columns it reads.
-- Load: mariadb -h127.0.0.1 -uone -pone -e "create database if not exists GalvevexSCADA" && mariadb -h127.0.0.1 -uone -pone GalvevexSCADA < db/GalvevexSCADA.sql

CREATE TABLE IF NOT EXISTS `FMM_Equipment` (
  `Id` bigint,
  `Code` varchar(191),
  `Name` varchar(191),
  `EquipmentTypeId` bigint
);

CREATE TABLE IF NOT EXISTS `FMM_EquipmentType` (
  `Id` bigint,
  `Code` varchar(191),
  `Name` varchar(191)
);

CREATE TABLE IF NOT EXISTS `Scada2_ATWStringer_Data` (
  `id` bigint,
  `EquipmentCode` varchar(191),
  `Status` int,
  `OKString` varchar(191),
  `NGString` varchar(191),
  `ReadTime` datetime
);

CREATE TABLE IF NOT EXISTS `Scada2_CommonHistoryData` (
  `EquipmentCode` varchar(191),
  `CreationTime` datetime,
  `ReadTime` datetime,
  `Timestamp` varchar(191),
  `Address` varchar(191),
  `Data` varchar(191)
);

CREATE TABLE IF NOT EXISTS `Scada2_JCZKJ_Data` (
  `Id` bigint,
  `EquipmentCode` varchar(191),
  `ReadTime` datetime,
  `NormetoStatus` int,
  `DB_131_00` int,
  `DB_131_02` int,
  `DB_131_04` int,
  `DB_131_06` int,
  `DB_131_08` int,
  `DB_131_10` int,
  `DB_131_12` int,
  `DB_131_14` int,
  `DB_131_16` int,
  `DB_131_18` int,
  `DB_131_20` int,
  `DB_131_22` int,
  `DB_131_24` int,
  `DB_131_26` int,
  `DB_131_28` int,
  `DB_131_30` int,
  `DB_131_32` int,
  `DB_131_34` int,
  `DB_131_36` int,
  `DB_131_38` int,
  `DB_131_40` int,
  `DB_131_42` int,
  `DB_131_44` int,
  `DB_131_46` int,
  `DB_131_48` int,
  `DB_131_50` int,
  `DB_131_52` int,
  `DB_131_54` int,
  `DB_131_56` int
);

CREATE TABLE IF NOT EXISTS `XNStringer_IIoT_RealData` (
  `EquipmentCode` varchar(191),
  `EquipmentName` varchar(191),
  `LastModificationTime` datetime,
  `A_WeldingTemp` double,
  `B_WeldingTemp` double,
  `A_Front_Heating_Temp` double,
  `A_Back_Heating_Temp` double,
  `B_Front_Heating_Temp` double,
  `B_Back_Heating_Temp` double,
  `A_RunTimes` double,
  `B_RunTimes` double,
  `Status` int,
  `Waitting` int,
  `Run` int,
  `Down` int,
  `TotalNumber` bigint,
  `A_TotalNumber` bigint,
  `B_TotalNumber` bigint,
  `BadNumber` bigint,
  `A_BadNumber` bigint,
  `B_BadNumber` bigint
);

CREATE TABLE IF NOT EXISTS `Scada2_LBHLH_Data` (
  `EquipmentCode` varchar(191),
  `ReadTime` datetime,
  `NormetoStatus` int,
  `D19300` int,
  `D27000` int,
  `D26000` int,
  `D26010` int,
  `D26020` int,
  `D26030` int,
  `D26040` int,
  `D26050` int,
  `D26060` int,
  `D26070` int,
  `D26080` int,
  `D26090` int,
  `D26100` int,
  `D26110` int,
  `D26120` int,
  `D26130` int,
  `D26140` int,
  `D26150` int,
  `D26160` int,
  `D26170` int,
  `D26180` int,
  `D26190` int,
  `D26200` int,
  `D26210` int,
  `D26220` int,
  `D26230` int
);

CREATE TABLE IF NOT EXISTS `Scada2_DRLPBJ_Data` (
  `EquipmentCode` varchar(191),
  `ReadTime` datetime,
  `NormetoStatus` int,
  `D9500` int,
  `D9510` int,
  `D9512` int,
  `D9514` int,
  `D9516` int,
  `D9518` int,
  `D9520` int,
  `D9522` int,
  `D9524` int,
  `D9526` int,
  `D9528` int,
  `D9530` int,
  `D9532` int,
  `D9534` int,
  `D9536` int,
  `D9538` int,
  `D9540` int,
  `D9542` int,
  `D9544` int,
  `D9546` int,
  `D9548` int,
  `D9550` int,
  `D9552` int,
  `D9554` int,
  `D9556` int,
  `D9570` int
);

CREATE TABLE IF NOT EXISTS `scada2_equipmentstatelog` (
  `Id` bigint,
  `EquipmentId` bigint,
  `FromEquipmentStateId` bigint,
  `StartTime` datetime,
  `EndTime` datetime
);

CREATE TABLE IF NOT EXISTS `FMM_EquipmentState` (
  `Id` bigint,
  `StateType` int,
  `Code` varchar(191),
  `Name` varchar(191)
);
