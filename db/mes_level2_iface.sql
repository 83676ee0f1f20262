-- Tables of the level-2 interface (mes_level2_iface); its record tables (laminate, compose, ...) are created by the programs that the code reads by raw SQL: only the columns it reads.
-- Load: mariadb -h127.0.0.1 -uone -pone -e "create database if not exists mes_level2_iface" && mariadb -h127.0.0.1 -uone -pone mes_level2_iface < db/mes_level2_iface.sql

CREATE TABLE IF NOT EXISTS `el` (
  `serial_nbr` varchar(191),
  `wks_id` varchar(191),
  `process_code` varchar(191),
  `el_grade` varchar(191),
  `wks_visit_date` datetime
);
ALTER TABLE `el`
  ADD COLUMN IF NOT EXISTS `operator` varchar(191),
  ADD COLUMN IF NOT EXISTS `el_path` varchar(191);

CREATE TABLE IF NOT EXISTS `el_hist` (
  `aiid` bigint,
  `serial_nbr` varchar(191),
  `wks_id` varchar(191),
  `process_code` varchar(191),
  `wks_visit_date` datetime
);
ALTER TABLE `el_hist`
  ADD COLUMN IF NOT EXISTS `el_grade` varchar(191),
  ADD COLUMN IF NOT EXISTS `operator` varchar(191);

CREATE TABLE IF NOT EXISTS `iv` (
  `serial_nbr` varchar(191),
  `wks_id` varchar(191),
  `wks_visit_date` datetime,
  `pmax` decimal(18,4),
  `voc` double,
  `isc` double,
  `vpm` double,
  `ipm` double,
  `ff` double,
  `rs` double,
  `rsh` double,
  `eff` double,
  `temp` double,
  `sun_ref` double
);
ALTER TABLE `iv`
  ADD COLUMN IF NOT EXISTS `operator` varchar(191),
  ADD COLUMN IF NOT EXISTS `env_temp` double,
  ADD COLUMN IF NOT EXISTS `surf_temp` double,
  ADD COLUMN IF NOT EXISTS `std_isc` double,
  ADD COLUMN IF NOT EXISTS `jigname` varchar(191);

-- Read by the sync client (MesSync.Client).

CREATE TABLE IF NOT EXISTS `iv_hist` (`aiid` bigint);
ALTER TABLE `iv_hist`
  ADD COLUMN IF NOT EXISTS `serial_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `wks_id` varchar(191),
  ADD COLUMN IF NOT EXISTS `wks_visit_date` datetime,
  ADD COLUMN IF NOT EXISTS `operator` varchar(191),
  ADD COLUMN IF NOT EXISTS `createtype` varchar(191),
  ADD COLUMN IF NOT EXISTS `pmax` double,
  ADD COLUMN IF NOT EXISTS `voc` double,
  ADD COLUMN IF NOT EXISTS `isc` double,
  ADD COLUMN IF NOT EXISTS `ipm` double,
  ADD COLUMN IF NOT EXISTS `vpm` double,
  ADD COLUMN IF NOT EXISTS `ff` double,
  ADD COLUMN IF NOT EXISTS `eff` double,
  ADD COLUMN IF NOT EXISTS `rs` double,
  ADD COLUMN IF NOT EXISTS `rsh` double,
  ADD COLUMN IF NOT EXISTS `sun_ref` double,
  ADD COLUMN IF NOT EXISTS `std_isc` double,
  ADD COLUMN IF NOT EXISTS `env_temp` double,
  ADD COLUMN IF NOT EXISTS `surf_temp` double,
  ADD COLUMN IF NOT EXISTS `sunf_temp` double,
  ADD COLUMN IF NOT EXISTS `temp` double,
  ADD COLUMN IF NOT EXISTS `ivfile_path` varchar(191),
  ADD COLUMN IF NOT EXISTS `jigname` varchar(191);

CREATE TABLE IF NOT EXISTS `laminate` (`LotNumber` varchar(191));
ALTER TABLE `laminate`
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
  ADD COLUMN IF NOT EXISTS `Pressure3SettingValue` varchar(191),
  ADD COLUMN IF NOT EXISTS `Status` varchar(191),
  ADD COLUMN IF NOT EXISTS `Count` int,
  ADD COLUMN IF NOT EXISTS `Creator` varchar(191),
  ADD COLUMN IF NOT EXISTS `Line` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureValue` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureValue2` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureValue3` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureValue4` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureValue5` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureValue6` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureValue7` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureValue8` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureValue9` varchar(191),
  ADD COLUMN IF NOT EXISTS `PhaseTime` datetime,
  ADD COLUMN IF NOT EXISTS `EquipmentCode` varchar(191);

-- MesGroup.Cron 生成查询条件_公共 (MesDB): the separator lines and positions.
CREATE TABLE IF NOT EXISTS `separator_lines` (`line_id` varchar(191));
ALTER TABLE `separator_lines`
  ADD COLUMN IF NOT EXISTS `line_id` varchar(191),
  ADD COLUMN IF NOT EXISTS `line_desc` varchar(191),
  ADD COLUMN IF NOT EXISTS `area_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `active_flag` int;

CREATE TABLE IF NOT EXISTS `separator_positions` (`return_value` varchar(191));
ALTER TABLE `separator_positions`
  ADD COLUMN IF NOT EXISTS `separator_pos_desc` varchar(191),
  ADD COLUMN IF NOT EXISTS `active_flag` int,
  ADD COLUMN IF NOT EXISTS `line_id` varchar(191);

-- Read by the report web API (MesReport.Api).

CREATE TABLE IF NOT EXISTS `PVM_Data` (`id` bigint);
ALTER TABLE `PVM_Data`
  ADD COLUMN IF NOT EXISTS `barcode` varchar(191),
  ADD COLUMN IF NOT EXISTS `line_no` varchar(191),
  ADD COLUMN IF NOT EXISTS `para1` varchar(191),
  ADD COLUMN IF NOT EXISTS `set11` varchar(191),
  ADD COLUMN IF NOT EXISTS `test11` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2hi1` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2lo1` varchar(191),
  ADD COLUMN IF NOT EXISTS `test21` varchar(191),
  ADD COLUMN IF NOT EXISTS `result1` varchar(191),
  ADD COLUMN IF NOT EXISTS `para2` varchar(191),
  ADD COLUMN IF NOT EXISTS `set12` varchar(191),
  ADD COLUMN IF NOT EXISTS `test12` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2hi2` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2lo2` varchar(191),
  ADD COLUMN IF NOT EXISTS `test22` varchar(191),
  ADD COLUMN IF NOT EXISTS `result2` varchar(191),
  ADD COLUMN IF NOT EXISTS `para3` varchar(191),
  ADD COLUMN IF NOT EXISTS `set13` varchar(191),
  ADD COLUMN IF NOT EXISTS `test13` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2hi3` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2lo3` varchar(191),
  ADD COLUMN IF NOT EXISTS `test23` varchar(191),
  ADD COLUMN IF NOT EXISTS `result3` varchar(191),
  ADD COLUMN IF NOT EXISTS `para4` varchar(191),
  ADD COLUMN IF NOT EXISTS `set14` varchar(191),
  ADD COLUMN IF NOT EXISTS `test14` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2hi4` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2lo4` varchar(191),
  ADD COLUMN IF NOT EXISTS `test24` varchar(191),
  ADD COLUMN IF NOT EXISTS `result4` varchar(191),
  ADD COLUMN IF NOT EXISTS `start` datetime,
  ADD COLUMN IF NOT EXISTS `finish` datetime,
  ADD COLUMN IF NOT EXISTS `total_sec` double,
  ADD COLUMN IF NOT EXISTS `result` varchar(191),
  ADD COLUMN IF NOT EXISTS `create_time` datetime,
  ADD COLUMN IF NOT EXISTS `modify_time` datetime,
  ADD COLUMN IF NOT EXISTS `workorder` varchar(191),
  ADD COLUMN IF NOT EXISTS `para5` varchar(191),
  ADD COLUMN IF NOT EXISTS `set15` varchar(191),
  ADD COLUMN IF NOT EXISTS `test15` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2hi5` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2lo5` varchar(191),
  ADD COLUMN IF NOT EXISTS `test25` varchar(191),
  ADD COLUMN IF NOT EXISTS `result5` varchar(191),
  ADD COLUMN IF NOT EXISTS `para6` varchar(191),
  ADD COLUMN IF NOT EXISTS `set16` varchar(191),
  ADD COLUMN IF NOT EXISTS `test16` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2hi6` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2lo6` varchar(191),
  ADD COLUMN IF NOT EXISTS `test26` varchar(191),
  ADD COLUMN IF NOT EXISTS `result6` varchar(191);

CREATE TABLE IF NOT EXISTS `YD9860_Data` (`id` bigint);
ALTER TABLE `YD9860_Data`
  ADD COLUMN IF NOT EXISTS `id` bigint,
  ADD COLUMN IF NOT EXISTS `barcode` varchar(191),
  ADD COLUMN IF NOT EXISTS `line_no` varchar(191),
  ADD COLUMN IF NOT EXISTS `para1` varchar(191),
  ADD COLUMN IF NOT EXISTS `set11` varchar(191),
  ADD COLUMN IF NOT EXISTS `test11` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2hi1` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2lo1` varchar(191),
  ADD COLUMN IF NOT EXISTS `test21` varchar(191),
  ADD COLUMN IF NOT EXISTS `result1` varchar(191),
  ADD COLUMN IF NOT EXISTS `para2` varchar(191),
  ADD COLUMN IF NOT EXISTS `set12` varchar(191),
  ADD COLUMN IF NOT EXISTS `test12` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2hi2` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2lo2` varchar(191),
  ADD COLUMN IF NOT EXISTS `test22` varchar(191),
  ADD COLUMN IF NOT EXISTS `result2` varchar(191),
  ADD COLUMN IF NOT EXISTS `para3` varchar(191),
  ADD COLUMN IF NOT EXISTS `set13` varchar(191),
  ADD COLUMN IF NOT EXISTS `test13` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2hi3` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2lo3` varchar(191),
  ADD COLUMN IF NOT EXISTS `test23` varchar(191),
  ADD COLUMN IF NOT EXISTS `result3` varchar(191),
  ADD COLUMN IF NOT EXISTS `para4` varchar(191),
  ADD COLUMN IF NOT EXISTS `set14` varchar(191),
  ADD COLUMN IF NOT EXISTS `test14` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2hi4` varchar(191),
  ADD COLUMN IF NOT EXISTS `set2lo4` varchar(191),
  ADD COLUMN IF NOT EXISTS `test24` varchar(191),
  ADD COLUMN IF NOT EXISTS `result4` varchar(191),
  ADD COLUMN IF NOT EXISTS `start` datetime,
  ADD COLUMN IF NOT EXISTS `finish` datetime,
  ADD COLUMN IF NOT EXISTS `total_sec` double,
  ADD COLUMN IF NOT EXISTS `result` varchar(191),
  ADD COLUMN IF NOT EXISTS `create_time` datetime,
  ADD COLUMN IF NOT EXISTS `modify_time` datetime;

CREATE TABLE IF NOT EXISTS `separator_request_log` (`serial_nbr` varchar(191));
ALTER TABLE `separator_request_log`
  ADD COLUMN IF NOT EXISTS `serial_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `line_id` varchar(191),
  ADD COLUMN IF NOT EXISTS `return_value` varchar(191),
  ADD COLUMN IF NOT EXISTS `error_msg` varchar(191),
  ADD COLUMN IF NOT EXISTS `request_time` datetime,
  ADD COLUMN IF NOT EXISTS `aiid` bigint;

-- MesReport.Api reports: hipot tester readings, and the EL grade of each image folder.
CREATE TABLE IF NOT EXISTS `PressureResistant` (
  `BarCode` varchar(191),
  `MemoryId` varchar(191),
  `StepId` varchar(191),
  `UserId` varchar(191),
  `ReadMode` varchar(191),
  `Source` varchar(191),
  `ReadData1` varchar(191),
  `Limit` varchar(191),
  `ReadData2` varchar(191),
  `ReadTime` datetime,
  `ReadResult` varchar(191),
  `LastTime` datetime
);
CREATE TABLE IF NOT EXISTS `config_elgrade_mapping` (`dir_name` varchar(191), `wks_id` varchar(191), `el_grade` varchar(191));

-- MesReport.Api reports: columns their queries read (EL history grade, module virtual id, hipot tests 5 and 6, work order of a hipot row).
CREATE TABLE IF NOT EXISTS `compose_hist` (`virtual_id` varchar(191), `zr21000` varchar(191));
CREATE TABLE IF NOT EXISTS `laminate_hist` (`LotNumber` varchar(191));
ALTER TABLE `laminate_hist`
  ADD COLUMN IF NOT EXISTS `Status` varchar(191),
  ADD COLUMN IF NOT EXISTS `Count` int,
  ADD COLUMN IF NOT EXISTS `Creator` varchar(191),
  ADD COLUMN IF NOT EXISTS `Line` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureValue` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureValue2` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureValue3` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureValue4` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureValue5` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureValue6` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureValue7` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureValue8` varchar(191),
  ADD COLUMN IF NOT EXISTS `TemperatureValue9` varchar(191);

-- OneMesGroupReport 电池片不良明细报表: the cell defects of each line, day and shift.
CREATE TABLE IF NOT EXISTS `cell_defect_detail` (
  `_flag` int,
  `area_code` varchar(191),
  `line_id` varchar(191),
  `belong_date` date,
  `shift_type` varchar(191),
  `supplier_name` varchar(191),
  `input_num` double,
  `material_bbtj_num` double,
  `material_qj_num` double,
  `material_yh_num` double,
  `materia_other_num` double,
  `scribing_xf_num` double,
  `scribing_hp_num` double,
  `weld_fragment_num1` double,
  `weld_fragment_num2` double,
  `weld_fragment_num3` double,
  `weld_fragment_num4` double,
  `weld_fragment_num5` double,
  `weld_fragment_num6` double,
  `weld_fragment_num7` double,
  `weld_fragment_num8` double,
  `weld_fragment_num9` double,
  `weldp_bd_num1` double,
  `weldp_fragment_num1` double,
  `weldp_bd_num2` double,
  `weldp_fragment_num2` double,
  `weldp_bd_num3` double,
  `weldp_fragment_num3` double,
  `weldp_bd_num4` double,
  `weldp_fragment_num4` double,
  `weldp_bd_num5` double,
  `weldp_fragment_num5` double,
  `weldp_bd_num6` double,
  `weldp_fragment_num6` double,
  `weldp_bd_num7` double,
  `weldp_fragment_num7` double,
  `weldp_bd_num8` double,
  `weldp_fragment_num8` double,
  `weldp_bd_num9` double,
  `weldp_fragment_num9` double,
  `lab_back_num1` double,
  `lab_fragment_num1` double,
  `lab_back_num2` double,
  `lab_fragment_num2` double,
  `lab_back_num3` double,
  `lab_fragment_num3` double,
  `lab_back_num4` double,
  `lab_fragment_num4` double,
  `lab_back_num5` double,
  `lab_fragment_num5` double,
  `lab_back_num6` double,
  `lab_fragment_num6` double,
  `lab_back_num7` double,
  `lab_fragment_num7` double,
  `lab_back_num8` double,
  `lab_fragment_num8` double,
  `lab_back_num9` double,
  `lab_fragment_num9` double,
  `other_fragment_num` double,
  `total_count` double,
  `total_fragment_rate` varchar(191),
  `llremark` varchar(191),
  `hpremark` varchar(191),
  `hjxfremark` varchar(191),
  `hjcremark` varchar(191),
  `dfremark` varchar(191)
);
