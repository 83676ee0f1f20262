-- Tables of the factory MES (mes_main) that the code reads by raw SQL: only the columns it reads.
-- Load: mariadb -h127.0.0.1 -uone -pone -e "create database if not exists mes_main" && mariadb -h127.0.0.1 -uone -pone mes_main < db/mes_main.sql

CREATE TABLE IF NOT EXISTS `assembly_status` (
  `serial_nbr` varchar(191),
  `workorder` varchar(191),
  `sale_order` varchar(191),
  `pallet_nbr` varchar(191),
  `pack_date` datetime,
  `create_date` datetime,
  `final_grade` varchar(191),
  `power_grade` varchar(191),
  `el_grade` varchar(191),
  `exterior_grade` varchar(191),
  `serial_status` varchar(191),
  `process_idx` int
);
ALTER TABLE `assembly_status`
  ADD COLUMN IF NOT EXISTS `ex_workorder` varchar(191),
  ADD COLUMN IF NOT EXISTS `module_color` varchar(191),
  ADD COLUMN IF NOT EXISTS `prefix` varchar(191),
  ADD COLUMN IF NOT EXISTS `suffix` varchar(191),
  ADD COLUMN IF NOT EXISTS `watercode` varchar(191),
  ADD COLUMN IF NOT EXISTS `ny_result` varchar(191),
  ADD COLUMN IF NOT EXISTS `current_grade` varchar(191),
  ADD COLUMN IF NOT EXISTS `process_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `pack_seq` int,
  ADD COLUMN IF NOT EXISTS `last_update` datetime,
  ADD COLUMN IF NOT EXISTS `isRepair` int,
  ADD COLUMN IF NOT EXISTS `product_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `pallettranDate` datetime,
  ADD COLUMN IF NOT EXISTS `vid` varchar(191),
  ADD COLUMN IF NOT EXISTS `username` varchar(191);

CREATE TABLE IF NOT EXISTS `config_defect_group` (
  `defect_group_id` int,
  `defect_group_desc` varchar(191),
  `active_flag` int
);
ALTER TABLE `config_defect_group`
  ADD COLUMN IF NOT EXISTS `defect_group_name` varchar(191);

CREATE TABLE IF NOT EXISTS `config_defect_type` (
  `defect_type_id` int,
  `defect_type_desc` varchar(191),
  `defect_group_id` int
);
ALTER TABLE `config_defect_type`
  ADD COLUMN IF NOT EXISTS `defect_type_name` varchar(191),
  ADD COLUMN IF NOT EXISTS `active_flag` int;

CREATE TABLE IF NOT EXISTS `config_mat_cell_attr` (
  `part_nbr` varchar(191),
  `lot_nbr` varchar(191),
  `attr_code` varchar(191),
  `attr_value` varchar(191)
);
ALTER TABLE `config_mat_cell_attr`
  ADD COLUMN IF NOT EXISTS `attr_valuecode` varchar(191);

CREATE TABLE IF NOT EXISTS `config_products` (
  `product_code` varchar(191),
  `cell_qty_value` int,
  `busbar_type_desc` varchar(191)
);
ALTER TABLE `config_products`
  ADD COLUMN IF NOT EXISTS `family_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `crys_type_desc` varchar(191),
  ADD COLUMN IF NOT EXISTS `cell_qty` int,
  ADD COLUMN IF NOT EXISTS `cell_color_desc` varchar(191),
  ADD COLUMN IF NOT EXISTS `mod_spec_desc` varchar(191),
  ADD COLUMN IF NOT EXISTS `mod_spec_value` varchar(191),
  ADD COLUMN IF NOT EXISTS `process_type` varchar(191),
  ADD COLUMN IF NOT EXISTS `process_type_desc` varchar(191),
  ADD COLUMN IF NOT EXISTS `process_type_value` varchar(191),
  ADD COLUMN IF NOT EXISTS `mod_weight` varchar(191),
  ADD COLUMN IF NOT EXISTS `feature_code_desc` varchar(191),
  ADD COLUMN IF NOT EXISTS `process_group_id` int,
  ADD COLUMN IF NOT EXISTS `crys_type_value` varchar(191),
  ADD COLUMN IF NOT EXISTS `crys_type_id` varchar(191),
  ADD COLUMN IF NOT EXISTS `mod_spec_id` varchar(191);

CREATE TABLE IF NOT EXISTS `config_workstation` (
  `wks_id` varchar(191),
  `wks_desc` varchar(191),
  `process_code` varchar(191),
  `area_code` varchar(191),
  `line_id` varchar(191),
  `M10_code` varchar(191),
  `active_flag` int
);

CREATE TABLE IF NOT EXISTS `defects` (
  `serial_nbr` varchar(191),
  `wks_id` varchar(191),
  `defect_type_id` int,
  `create_date` datetime
);
ALTER TABLE `defects`
  ADD COLUMN IF NOT EXISTS `aiid` bigint,
  ADD COLUMN IF NOT EXISTS `defect_position` varchar(191),
  ADD COLUMN IF NOT EXISTS `remark` varchar(191),
  ADD COLUMN IF NOT EXISTS `operator` varchar(191),
  ADD COLUMN IF NOT EXISTS `process_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `process_code_desc` varchar(191),
  ADD COLUMN IF NOT EXISTS `uniqueid` varchar(191),
  ADD COLUMN IF NOT EXISTS `according_std` varchar(191),
  ADD COLUMN IF NOT EXISTS `defect_cell_qty` int;

CREATE TABLE IF NOT EXISTS `df_areas` (
  `area_code` varchar(191),
  `descriptions` varchar(191),
  `active_flag` int
);
ALTER TABLE `df_areas`
  ADD COLUMN IF NOT EXISTS `plant_code` varchar(191);

CREATE TABLE IF NOT EXISTS `df_lines` (
  `line_id` varchar(191),
  `area_code` varchar(191),
  `descriptions` varchar(191),
  `active_flag` int
);
ALTER TABLE `df_lines`
  ADD COLUMN IF NOT EXISTS `TargetCapacity` int;

CREATE TABLE IF NOT EXISTS `df_processes` (
  `process_code` varchar(191),
  `descriptions` varchar(191),
  `site_group` varchar(191),
  `active_flag` int
);
ALTER TABLE `df_processes`
  ADD COLUMN IF NOT EXISTS `process_seq` int,
  ADD COLUMN IF NOT EXISTS `Seq` int;

CREATE TABLE IF NOT EXISTS `df_shift_type` (
  `shift_type` tinyint,
  `shift_time` varchar(191),
  `descriptions` varchar(191)
);
ALTER TABLE `df_shift_type`
  ADD COLUMN IF NOT EXISTS `active_flag` int,
  ADD COLUMN IF NOT EXISTS `end_time` varchar(191),
  ADD COLUMN IF NOT EXISTS `is_nextday` int;

CREATE TABLE IF NOT EXISTS `New_WorkOrder_info` (
  `workorder` varchar(191),
  `sale_order` varchar(191)
);
ALTER TABLE `New_WorkOrder_info`
  ADD COLUMN IF NOT EXISTS `completewh` bigint,
  ADD COLUMN IF NOT EXISTS `completebin` bigint,
  ADD COLUMN IF NOT EXISTS `product_code` varchar(191);

CREATE TABLE IF NOT EXISTS `NormalGear` (
  `WorkOrder` varchar(191),
  `Type` varchar(191),
  `Gear` varchar(191),
  `Min` decimal(18,4),
  `Max` decimal(18,4)
);
ALTER TABLE `NormalGear`
  ADD COLUMN IF NOT EXISTS `Id` int,
  ADD COLUMN IF NOT EXISTS `OptionId` int,
  ADD COLUMN IF NOT EXISTS `ManagerData` varchar(191);
CREATE TABLE IF NOT EXISTS `WoSettingOption` (`Id` int, `value` varchar(191));

CREATE TABLE IF NOT EXISTS `OrderData` (
  `SaleOrder` varchar(191),
  `TotalNum` bigint,
  `CreateTime` datetime
);
ALTER TABLE `OrderData`
  ADD COLUMN IF NOT EXISTS `Id` bigint auto_increment primary key,
  ADD COLUMN IF NOT EXISTS `ProductCode` varchar(191),
  ADD COLUMN IF NOT EXISTS `Customer` varchar(191),
  ADD COLUMN IF NOT EXISTS `OfflineNum` bigint,
  ADD COLUMN IF NOT EXISTS `OnlineNum` bigint,
  ADD COLUMN IF NOT EXISTS `InboundNum` bigint,
  ADD COLUMN IF NOT EXISTS `SaleNum` bigint,
  ADD COLUMN IF NOT EXISTS `PowerGear` varchar(191),
  ADD COLUMN IF NOT EXISTS `PowerGearRange1` varchar(191),
  ADD COLUMN IF NOT EXISTS `PowerGearRange2` varchar(191),
  ADD COLUMN IF NOT EXISTS `BeginTime` datetime,
  ADD COLUMN IF NOT EXISTS `EndTime` datetime,
  ADD COLUMN IF NOT EXISTS `CreateUser` varchar(191),
  ADD COLUMN IF NOT EXISTS `Type` int,
  ADD COLUMN IF NOT EXISTS `HeadquartersKey` varchar(191),
  ADD COLUMN IF NOT EXISTS `FactoryProfile` varchar(191),
  ADD COLUMN IF NOT EXISTS `FactoryAlias` varchar(191),
  ADD COLUMN IF NOT EXISTS `DeliveryDate` datetime;

CREATE TABLE IF NOT EXISTS `pack_pallets` (
  `pallet_nbr` varchar(191),
  `workorder` varchar(191),
  `pallet_status` int,
  `pallet_qty` int,
  `wks_id` varchar(191),
  `end_time` datetime
);
ALTER TABLE `pack_pallets`
  ADD COLUMN IF NOT EXISTS `product_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `final_grade` varchar(191),
  ADD COLUMN IF NOT EXISTS `power_grade` varchar(191),
  ADD COLUMN IF NOT EXISTS `current_grade` varchar(191),
  ADD COLUMN IF NOT EXISTS `cell_color` varchar(191),
  ADD COLUMN IF NOT EXISTS `mod_color` varchar(191),
  ADD COLUMN IF NOT EXISTS `pack_date` datetime,
  ADD COLUMN IF NOT EXISTS `shift_type` varchar(191),
  ADD COLUMN IF NOT EXISTS `check_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `check_status` varchar(191),
  ADD COLUMN IF NOT EXISTS `container_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `stock_in_location` varchar(191),
  ADD COLUMN IF NOT EXISTS `stock_in_operator` varchar(191),
  ADD COLUMN IF NOT EXISTS `WarehousTime` datetime,
  ADD COLUMN IF NOT EXISTS `WarehousApplyTime` datetime,
  ADD COLUMN IF NOT EXISTS `oba_spot_check` varchar(191),
  ADD COLUMN IF NOT EXISTS `cell_crys_type_id` varchar(191),
  ADD COLUMN IF NOT EXISTS `mark_label` varchar(191),
  ADD COLUMN IF NOT EXISTS `tpt_type` varchar(191),
  ADD COLUMN IF NOT EXISTS `is_bond` int,
  ADD COLUMN IF NOT EXISTS `bonded_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `pitch_hole` varchar(191),
  ADD COLUMN IF NOT EXISTS `jbox_type` varchar(191),
  ADD COLUMN IF NOT EXISTS `shelve_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `workorder_original` varchar(191),
  ADD COLUMN IF NOT EXISTS `packrule_string` varchar(191),
  ADD COLUMN IF NOT EXISTS `product_code_original` varchar(191),
  ADD COLUMN IF NOT EXISTS `power_grade_group_id` int,
  ADD COLUMN IF NOT EXISTS `pallet_station` varchar(191),
  ADD COLUMN IF NOT EXISTS `operators` varchar(191),
  ADD COLUMN IF NOT EXISTS `material_code` varchar(191);

CREATE TABLE IF NOT EXISTS `qc_visit` (
  `serial_nbr` varchar(191),
  `wks_id` varchar(191),
  `serial_status` varchar(191),
  `create_date` datetime
);
ALTER TABLE `qc_visit`
  ADD COLUMN IF NOT EXISTS `aiid` bigint,
  ADD COLUMN IF NOT EXISTS `operator` varchar(191),
  ADD COLUMN IF NOT EXISTS `visit_type` varchar(191),
  ADD COLUMN IF NOT EXISTS `exterior_grade` varchar(191),
  ADD COLUMN IF NOT EXISTS `el_grade` varchar(191),
  ADD COLUMN IF NOT EXISTS `changeNumber` int,
  ADD COLUMN IF NOT EXISTS `changeLot` varchar(191),
  ADD COLUMN IF NOT EXISTS `uniqueid` varchar(191),
  ADD COLUMN IF NOT EXISTS `mendingoperator` varchar(191),
  ADD COLUMN IF NOT EXISTS `ReworkPorcessCode` varchar(191),
  ADD COLUMN IF NOT EXISTS `schedule_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `original_el_grade` varchar(191),
  ADD COLUMN IF NOT EXISTS `original_exterior_grade` varchar(191);

CREATE TABLE IF NOT EXISTS `trace_componnet_lot` (
  `serial_nbr` varchar(191),
  `part_type` varchar(191),
  `part_nbr` varchar(191),
  `supplier_code` varchar(191),
  `lot_nbr` varchar(191),
  `wks_visit_date` datetime
);
ALTER TABLE `trace_componnet_lot`
  ADD COLUMN IF NOT EXISTS `aiid` bigint,
  ADD COLUMN IF NOT EXISTS `wks_id` varchar(191),
  ADD COLUMN IF NOT EXISTS `wks_visit_aiid` bigint;

CREATE TABLE IF NOT EXISTS `trace_workstation_visit` (
  `aiid` bigint AUTO_INCREMENT PRIMARY KEY,
  `serial_nbr` varchar(191),
  `schedule_nbr` varchar(191),
  `wks_id` varchar(191),
  `wks_visit_date` datetime,
  `visit_type` varchar(191),
  `shift_type` int,
  `operator` varchar(191),
  `classtime` datetime
);
ALTER TABLE `trace_workstation_visit`
  ADD COLUMN IF NOT EXISTS `ProcessCode` varchar(191),
  ADD COLUMN IF NOT EXISTS `other_user` varchar(191);

CREATE TABLE IF NOT EXISTS `wo_mfg` (
  `workorder` varchar(191),
  `area_code` varchar(191),
  `product_code` varchar(191),
  `sale_order` varchar(191),
  `plan_qty` int,
  `create_date` datetime,
  `cell_qty` varchar(191),
  `crys_type` varchar(191),
  `workorder_type` varchar(191)
);
ALTER TABLE `wo_mfg`
  ADD COLUMN IF NOT EXISTS `wo_status` varchar(191),
  ADD COLUMN IF NOT EXISTS `warning_qty` int,
  ADD COLUMN IF NOT EXISTS `target_qty` int,
  ADD COLUMN IF NOT EXISTS `finish_time` datetime,
  ADD COLUMN IF NOT EXISTS `customer` varchar(191),
  ADD COLUMN IF NOT EXISTS `OEMcustomer` varchar(191),
  ADD COLUMN IF NOT EXISTS `Order_Type` varchar(191),
  ADD COLUMN IF NOT EXISTS `power_grade_group_id` int,
  ADD COLUMN IF NOT EXISTS `plan_date` date,
  ADD COLUMN IF NOT EXISTS `mod_color` varchar(191),
  ADD COLUMN IF NOT EXISTS `erpwork` varchar(191),
  ADD COLUMN IF NOT EXISTS `sn_qty` int;

-- Read by the sync client (MesSync.Client).

CREATE TABLE IF NOT EXISTS `assembly_basis` (`serial_nbr` varchar(191));
ALTER TABLE `assembly_basis`
  ADD COLUMN IF NOT EXISTS `pro_req_num` varchar(191),
  ADD COLUMN IF NOT EXISTS `product_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `cell_part_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `cell_supplier_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `cell_lot_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `glass_part_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `glass_supplier_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `glass_lot_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `eva_part_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `eva_supplier_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `eva_lot_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `bks_part_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `bks_supplier_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `bks_lot_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `frame_part_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `frame_supplier_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `frame_lot_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `jbox_part_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `jbox_supplier_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `jbox_lot_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `huiliu_part_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `huiliu_supplier_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `huiliu_lot_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `hulian_part_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `hulian_supplier_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `hulian_lot_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `workorder` varchar(191);

CREATE TABLE IF NOT EXISTS `OrderDataDetail` (`Id` bigint auto_increment primary key);
ALTER TABLE `OrderDataDetail`
  ADD COLUMN IF NOT EXISTS `Id` bigint auto_increment primary key,
  ADD COLUMN IF NOT EXISTS `SaleOrder` varchar(191),
  ADD COLUMN IF NOT EXISTS `OnlyNumber` varchar(191),
  ADD COLUMN IF NOT EXISTS `pro_req_num` varchar(191),
  ADD COLUMN IF NOT EXISTS `CreateTime` datetime,
  ADD COLUMN IF NOT EXISTS `sales_area` varchar(191),
  ADD COLUMN IF NOT EXISTS `product_num` bigint;

CREATE TABLE IF NOT EXISTS `df_wo_type` (`workorder_type` varchar(191));
ALTER TABLE `df_wo_type`
  ADD COLUMN IF NOT EXISTS `workorder_type` varchar(191),
  ADD COLUMN IF NOT EXISTS `descriptions` varchar(191);

CREATE TABLE IF NOT EXISTS `df_source` (`source_id` varchar(191));
ALTER TABLE `df_source`
  ADD COLUMN IF NOT EXISTS `source_desc` varchar(191),
  ADD COLUMN IF NOT EXISTS `source_value` varchar(191),
  ADD COLUMN IF NOT EXISTS `source_group_name` varchar(191),
  ADD COLUMN IF NOT EXISTS `source_group_desc` varchar(191),
  ADD COLUMN IF NOT EXISTS `snd_group` varchar(191),
  ADD COLUMN IF NOT EXISTS `active_flag` int;

CREATE TABLE IF NOT EXISTS `df_check_status` (`check_status` varchar(191));
ALTER TABLE `df_check_status`
  ADD COLUMN IF NOT EXISTS `check_status` varchar(191),
  ADD COLUMN IF NOT EXISTS `check_status_desc` varchar(191);

CREATE TABLE IF NOT EXISTS `config_mat_attr` (`part_nbr` varchar(191));
ALTER TABLE `config_mat_attr`
  ADD COLUMN IF NOT EXISTS `part_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `part_type` varchar(191),
  ADD COLUMN IF NOT EXISTS `attr_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `attr_value` varchar(191),
  ADD COLUMN IF NOT EXISTS `attr_valuecode` varchar(191);

CREATE TABLE IF NOT EXISTS `config_mat_cell_attr_log` (`part_nbr` varchar(191));
ALTER TABLE `config_mat_cell_attr_log`
  ADD COLUMN IF NOT EXISTS `part_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `lot_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `attr_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `attr_value` varchar(191),
  ADD COLUMN IF NOT EXISTS `attr_valuecode` varchar(191),
  ADD COLUMN IF NOT EXISTS `attr_value_new` varchar(191),
  ADD COLUMN IF NOT EXISTS `attr_valuecode_new` varchar(191),
  ADD COLUMN IF NOT EXISTS `userid` varchar(191),
  ADD COLUMN IF NOT EXISTS `inserttime` varchar(191);

CREATE TABLE IF NOT EXISTS `pallets_deleted_hist` (`pallet_nbr` varchar(191));
ALTER TABLE `pallets_deleted_hist`
  ADD COLUMN IF NOT EXISTS `del_time` datetime,
  ADD COLUMN IF NOT EXISTS `machine_name` varchar(191),
  ADD COLUMN IF NOT EXISTS `wks_id` varchar(191),
  ADD COLUMN IF NOT EXISTS `operator` varchar(191);

CREATE TABLE IF NOT EXISTS `pallets_check` (`check_nbr` varchar(191));
ALTER TABLE `pallets_check`
  ADD COLUMN IF NOT EXISTS `check_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `create_date` datetime,
  ADD COLUMN IF NOT EXISTS `operator` varchar(191),
  ADD COLUMN IF NOT EXISTS `check_status` varchar(191);

CREATE TABLE IF NOT EXISTS `config_bom_mfg` (`product_code` varchar(191));
ALTER TABLE `config_bom_mfg`
  ADD COLUMN IF NOT EXISTS `product_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `workorder` varchar(191),
  ADD COLUMN IF NOT EXISTS `process_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `part_type` varchar(191),
  ADD COLUMN IF NOT EXISTS `part_type_desc` varchar(191),
  ADD COLUMN IF NOT EXISTS `is_primary` int,
  ADD COLUMN IF NOT EXISTS `bom_part_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `primary_part` varchar(191),
  ADD COLUMN IF NOT EXISTS `serial_requirement` double,
  ADD COLUMN IF NOT EXISTS `lost_ratio` double,
  ADD COLUMN IF NOT EXISTS `uom` varchar(191),
  ADD COLUMN IF NOT EXISTS `real_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `orig_batch_nbr` varchar(191);

CREATE TABLE IF NOT EXISTS `batches_OriginBatches` (`id` bigint auto_increment primary key);
ALTER TABLE `batches_OriginBatches`
  ADD COLUMN IF NOT EXISTS `id` bigint auto_increment primary key,
  ADD COLUMN IF NOT EXISTS `workorder` varchar(191),
  ADD COLUMN IF NOT EXISTS `part_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `orig_batch_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `part_type` varchar(191),
  ADD COLUMN IF NOT EXISTS `uom` varchar(191),
  ADD COLUMN IF NOT EXISTS `originIssue_qty` decimal(18,4),
  ADD COLUMN IF NOT EXISTS `surplus_qty` decimal(18,4),
  ADD COLUMN IF NOT EXISTS `used_qty` decimal(18,4),
  ADD COLUMN IF NOT EXISTS `damage_qty` decimal(18,4),
  ADD COLUMN IF NOT EXISTS `back_qty` decimal(18,4),
  ADD COLUMN IF NOT EXISTS `ERP_Flag` varchar(191),
  ADD COLUMN IF NOT EXISTS `operator` varchar(191),
  ADD COLUMN IF NOT EXISTS `CreateDate` datetime,
  ADD COLUMN IF NOT EXISTS `supplier_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `second_supplier_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `StockName` varchar(191),
  ADD COLUMN IF NOT EXISTS `remark` varchar(191),
  ADD COLUMN IF NOT EXISTS `is_ok` varchar(191);

CREATE TABLE IF NOT EXISTS `pack_material_lot` (`lot_nbr` varchar(191));
ALTER TABLE `pack_material_lot`
  ADD COLUMN IF NOT EXISTS `lot_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `lot_qty` decimal(18,4),
  ADD COLUMN IF NOT EXISTS `lot_qty_remaining` decimal(18,4),
  ADD COLUMN IF NOT EXISTS `back_qty` decimal(18,4),
  ADD COLUMN IF NOT EXISTS `create_date` datetime,
  ADD COLUMN IF NOT EXISTS `part_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `supplier_lot` varchar(191),
  ADD COLUMN IF NOT EXISTS `orig_batch_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `workorder` varchar(191),
  ADD COLUMN IF NOT EXISTS `schedule_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `uom` varchar(191),
  ADD COLUMN IF NOT EXISTS `serial_requirement` varchar(191),
  ADD COLUMN IF NOT EXISTS `operator` varchar(191),
  ADD COLUMN IF NOT EXISTS `wks_id` varchar(191),
  ADD COLUMN IF NOT EXISTS `supplier_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `second_supplier_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `mark` varchar(191);

CREATE TABLE IF NOT EXISTS `MaterialBack` (`backNum` varchar(191));
ALTER TABLE `MaterialBack`
  ADD COLUMN IF NOT EXISTS `backNum` varchar(191),
  ADD COLUMN IF NOT EXISTS `workOrder` varchar(191),
  ADD COLUMN IF NOT EXISTS `status` varchar(191),
  ADD COLUMN IF NOT EXISTS `warehouseTube` varchar(191),
  ADD COLUMN IF NOT EXISTS `Remark` varchar(191),
  ADD COLUMN IF NOT EXISTS `createDate` varchar(191),
  ADD COLUMN IF NOT EXISTS `username` varchar(191),
  ADD COLUMN IF NOT EXISTS `ErpSalesmanKey` varchar(191);

CREATE TABLE IF NOT EXISTS `BatchMaterialBack` (`backNum` varchar(191));
ALTER TABLE `BatchMaterialBack`
  ADD COLUMN IF NOT EXISTS `backNum` varchar(191),
  ADD COLUMN IF NOT EXISTS `origId` varchar(191),
  ADD COLUMN IF NOT EXISTS `origLot` varchar(191),
  ADD COLUMN IF NOT EXISTS `materialLot` varchar(191),
  ADD COLUMN IF NOT EXISTS `backQty` decimal(18,4);

CREATE TABLE IF NOT EXISTS `ZPMaterialBack` (`backNum` varchar(191));
ALTER TABLE `ZPMaterialBack`
  ADD COLUMN IF NOT EXISTS `backNum` varchar(191),
  ADD COLUMN IF NOT EXISTS `origId` varchar(191),
  ADD COLUMN IF NOT EXISTS `lotNbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `backQty` decimal(18,4);

CREATE TABLE IF NOT EXISTS `wks_SerialSecurityCode_Log` (`id` bigint);
ALTER TABLE `wks_SerialSecurityCode_Log`
  ADD COLUMN IF NOT EXISTS `id` bigint,
  ADD COLUMN IF NOT EXISTS `serial_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `SecurityCode` varchar(191),
  ADD COLUMN IF NOT EXISTS `create_date` datetime,
  ADD COLUMN IF NOT EXISTS `wks_id` varchar(191),
  ADD COLUMN IF NOT EXISTS `Operator` varchar(191),
  ADD COLUMN IF NOT EXISTS `qrCode` varchar(191),
  ADD COLUMN IF NOT EXISTS `nameplateCode` varchar(191),
  ADD COLUMN IF NOT EXISTS `valiType` varchar(191),
  ADD COLUMN IF NOT EXISTS `Message` varchar(191),
  ADD COLUMN IF NOT EXISTS `second_serial_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `third_serial_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `result` varchar(191);

CREATE TABLE IF NOT EXISTS `config_finalgrade` (`customer` varchar(191));
ALTER TABLE `config_finalgrade`
  ADD COLUMN IF NOT EXISTS `customer` varchar(191),
  ADD COLUMN IF NOT EXISTS `exterior_grade` varchar(191),
  ADD COLUMN IF NOT EXISTS `el_grade` varchar(191),
  ADD COLUMN IF NOT EXISTS `final_grade` varchar(191),
  ADD COLUMN IF NOT EXISTS `final_gradecode` varchar(191),
  ADD COLUMN IF NOT EXISTS `mesgroup_key` varchar(191);

CREATE TABLE IF NOT EXISTS `sample` (`id` bigint);
ALTER TABLE `sample`
  ADD COLUMN IF NOT EXISTS `sn` varchar(191),
  ADD COLUMN IF NOT EXISTS `pmax` double,
  ADD COLUMN IF NOT EXISTS `voc` double,
  ADD COLUMN IF NOT EXISTS `isc` double,
  ADD COLUMN IF NOT EXISTS `vpm` double,
  ADD COLUMN IF NOT EXISTS `ipm` double,
  ADD COLUMN IF NOT EXISTS `ff` double,
  ADD COLUMN IF NOT EXISTS `_flag` int,
  ADD COLUMN IF NOT EXISTS `tmod` double,
  ADD COLUMN IF NOT EXISTS `productiontype` varchar(191),
  ADD COLUMN IF NOT EXISTS `moduletype` varchar(191),
  ADD COLUMN IF NOT EXISTS `endtime` datetime,
  ADD COLUMN IF NOT EXISTS `_created` datetime;

CREATE TABLE IF NOT EXISTS `material_binding_log` (`Id` bigint);
ALTER TABLE `material_binding_log`
  ADD COLUMN IF NOT EXISTS `Id` bigint,
  ADD COLUMN IF NOT EXISTS `Created` bigint,
  ADD COLUMN IF NOT EXISTS `Updated` bigint,
  ADD COLUMN IF NOT EXISTS `WorkOrder` varchar(191),
  ADD COLUMN IF NOT EXISTS `LotNbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `PartType` varchar(191),
  ADD COLUMN IF NOT EXISTS `PartDetail` varchar(191),
  ADD COLUMN IF NOT EXISTS `ProcessCode` varchar(191),
  ADD COLUMN IF NOT EXISTS `LogStamp` bigint,
  ADD COLUMN IF NOT EXISTS `LogDate` varchar(191),
  ADD COLUMN IF NOT EXISTS `LogTime` varchar(191),
  ADD COLUMN IF NOT EXISTS `AreaCode` varchar(191),
  ADD COLUMN IF NOT EXISTS `Line` varchar(191),
  ADD COLUMN IF NOT EXISTS `ShiftType` int,
  ADD COLUMN IF NOT EXISTS `ChangeType` int;

CREATE TABLE IF NOT EXISTS `defect_fragment_import` (`_key` varchar(191));
ALTER TABLE `defect_fragment_import`
  ADD COLUMN IF NOT EXISTS `_key` varchar(191),
  ADD COLUMN IF NOT EXISTS `Id` bigint,
  ADD COLUMN IF NOT EXISTS `Created` bigint,
  ADD COLUMN IF NOT EXISTS `Updated` bigint,
  ADD COLUMN IF NOT EXISTS `WksId` varchar(191),
  ADD COLUMN IF NOT EXISTS `AreaCode` varchar(191),
  ADD COLUMN IF NOT EXISTS `LineCode` varchar(191),
  ADD COLUMN IF NOT EXISTS `ShiftType` varchar(191),
  ADD COLUMN IF NOT EXISTS `ShiftDate` varchar(191),
  ADD COLUMN IF NOT EXISTS `modSize` varchar(191),
  ADD COLUMN IF NOT EXISTS `cellSize` varchar(191),
  ADD COLUMN IF NOT EXISTS `celltype` varchar(191),
  ADD COLUMN IF NOT EXISTS `cellsupplier` varchar(191),
  ADD COLUMN IF NOT EXISTS `CellInput` int,
  ADD COLUMN IF NOT EXISTS `PurchaseDefect` int,
  ADD COLUMN IF NOT EXISTS `MachineDefect` int,
  ADD COLUMN IF NOT EXISTS `ArtificialDefect` int,
  ADD COLUMN IF NOT EXISTS `WeldBefore` int,
  ADD COLUMN IF NOT EXISTS `BunchBackDefect` int,
  ADD COLUMN IF NOT EXISTS `LaminateDefect` int,
  ADD COLUMN IF NOT EXISTS `WeldAfter` int,
  ADD COLUMN IF NOT EXISTS `TotalDefect` int;

-- OneMesGroupReport 工单加量记录 (SubDB).
CREATE TABLE IF NOT EXISTS `wo_dosage_log` (
  `Workorder` varchar(191),
  `bef_plan_num` int,
  `add_plan_num` int,
  `bef_warn_num` int,
  `add_warn_num` int,
  `bef_wo_num` int,
  `add_wo_num` int,
  `creator` varchar(191),
  `time` datetime
);

-- OneMesGroupReport 条码补打记录表 (SubDB).
CREATE TABLE IF NOT EXISTS `assembly_Reprintlog` (
  `serial_nbr` varchar(191),
  `PrintTemplate` varchar(191),
  `create_date` datetime,
  `op_id` varchar(191),
  `pc_id` varchar(191),
  `Reason` varchar(191)
);

-- Read by the report web API (MesReport.Api).

CREATE TABLE IF NOT EXISTS `df_pallet_status` (`pallet_status` int);
ALTER TABLE `df_pallet_status`
  ADD COLUMN IF NOT EXISTS `pallet_status` int,
  ADD COLUMN IF NOT EXISTS `pallet_status_desc` varchar(191);

-- 工单达成情况 (WOFinsihStatus.QueryInfo runs it through EXEC): one row per work order; empty arguments filter nothing.
CREATE OR REPLACE PROCEDURE `prWOFinishStatus` (IN p_wo varchar(191), IN p_sales varchar(191), IN p_customer varchar(191), IN p_bt varchar(50), IN p_et varchar(50))
SELECT w.create_date
  , ifnull((SELECT min(a.create_date) FROM assembly_status a WHERE a.workorder = w.workorder), '') AS firstlottime
  , ifnull(ds.source_desc, ifnull(w.customer, '')) AS customer, w.sale_order, w.workorder
  , ifnull((SELECT a.serial_nbr FROM assembly_status a WHERE a.workorder = w.workorder ORDER BY a.create_date, a.serial_nbr LIMIT 1), '') AS firstlot
  , w.product_code, w.plan_qty
  , (SELECT count(DISTINCT t.serial_nbr) FROM trace_workstation_visit t JOIN config_workstation c ON c.wks_id = t.wks_id JOIN assembly_status a ON a.serial_nbr = t.serial_nbr WHERE a.workorder = w.workorder AND c.process_code = 'M15') AS laminationqty
  , (SELECT count(DISTINCT t.serial_nbr) FROM trace_workstation_visit t JOIN config_workstation c ON c.wks_id = t.wks_id JOIN assembly_status a ON a.serial_nbr = t.serial_nbr WHERE a.workorder = w.workorder AND c.process_code = 'M45') AS ZKT
  , (SELECT count(DISTINCT t.serial_nbr) FROM trace_workstation_visit t JOIN config_workstation c ON c.wks_id = t.wks_id JOIN assembly_status a ON a.serial_nbr = t.serial_nbr WHERE a.workorder = w.workorder AND c.process_code = 'N60') AS QXT
  , ifnull((SELECT group_concat(DISTINCT ms.descriptions) FROM trace_componnet_lot l JOIN assembly_status a ON a.serial_nbr = l.serial_nbr JOIN mes_level4_iface.master_supplier ms ON ms.supplier_code = l.supplier_code WHERE a.workorder = w.workorder AND l.part_type = 'CELL'), '') AS cell_supplier_desc
  , ifnull((SELECT group_concat(DISTINCT ca.attr_value) FROM trace_componnet_lot l JOIN assembly_status a ON a.serial_nbr = l.serial_nbr JOIN config_mat_cell_attr ca ON ca.part_nbr = l.part_nbr AND ca.attr_code = 'cell_uop' WHERE a.workorder = w.workorder AND l.part_type = 'CELL'), '') AS cell_uop
  , (SELECT concat(count(CASE WHEN a.final_grade = 'A' THEN 1 END), '|', count(CASE WHEN a.final_grade = 'B' THEN 1 END), '|', count(CASE WHEN a.final_grade = 'C' THEN 1 END)) FROM assembly_status a WHERE a.workorder = w.workorder) AS gradeqty
  , (SELECT concat(ifnull(round(max(iv.pmax), 2), 0), '|', ifnull(round(min(iv.pmax), 2), 0), '|', ifnull(round(avg(iv.pmax), 2), 0)) FROM mes_level2_iface.iv iv JOIN assembly_status a ON a.serial_nbr = iv.serial_nbr WHERE a.workorder = w.workorder) AS testpower
FROM wo_mfg w
LEFT JOIN df_source ds ON ds.source_value = w.customer
WHERE (ifnull(p_wo, '') = '' OR w.workorder = p_wo) AND (ifnull(p_sales, '') = '' OR w.sale_order = p_sales) AND (ifnull(p_customer, '') = '' OR w.customer = p_customer)
  AND (ifnull(p_bt, '') = '' OR ifnull(p_et, '') = '' OR (w.create_date >= p_bt AND w.create_date <= p_et))
ORDER BY w.create_date DESC, w.workorder;

CREATE TABLE IF NOT EXISTS `config_mat_cell` (`part_nbr` varchar(191));
ALTER TABLE `config_mat_cell`
  ADD COLUMN IF NOT EXISTS `part_nbr` varchar(191),
  ADD COLUMN IF NOT EXISTS `cell_uop` varchar(191),
  ADD COLUMN IF NOT EXISTS `cell_eff` varchar(191);

CREATE TABLE IF NOT EXISTS `MergeLot_Log` (`Username` varchar(191));
ALTER TABLE `MergeLot_Log`
  ADD COLUMN IF NOT EXISTS `Username` varchar(191),
  ADD COLUMN IF NOT EXISTS `Create_Date` datetime,
  ADD COLUMN IF NOT EXISTS `Main_Batch` varchar(191),
  ADD COLUMN IF NOT EXISTS `Passive_Batch` varchar(191),
  ADD COLUMN IF NOT EXISTS `Lot_Qty` int;

CREATE TABLE IF NOT EXISTS `df_serial_status` (`serial_status` varchar(191), `descriptions` varchar(191));

-- OneMesGroupReport 每日每班产量报表 (SubDB).
CREATE TABLE IF NOT EXISTS `New_ProductAuthorizedState` (`product_code` varchar(191), `authorized_state` int);

-- MesReport.Api 时段产能分析 (PeriodCapacityAnalysisDal, HomeBoardDal): 基准均产（焊接/其他）与目标产能。
CREATE TABLE IF NOT EXISTS `rule_setcapacity` (`type` varchar(191), `value` int);

-- MesReport.Api 划片机报表 (DicingInfoDal, Order.Options): 划片机导入数据。
CREATE TABLE IF NOT EXISTS `dicing_info_input` (
  `_key` varchar(191),
  `_flag` int,
  `wks_id` varchar(191),
  `shift_date` varchar(191),
  `class_type` varchar(191),
  `cell_supplier` varchar(191),
  `cell_input` int,
  `fragment_qty` int
);

-- MesReport.Api reports (工序路线, 访问类型, 功率档, 良率指标, 产线目标产能).
CREATE TABLE IF NOT EXISTS `config_process` (`process_group_id` int, `process_code` varchar(191), `process_idx` int);
CREATE TABLE IF NOT EXISTS `config_process_group` (`process_group_id` int, `descriptions` varchar(191), `process_group_code` varchar(191), `active_flag` int);
CREATE TABLE IF NOT EXISTS `df_wks_visit_type` (`visit_type` varchar(191), `visit_type_desc` varchar(191));
CREATE TABLE IF NOT EXISTS `config_power` (`power_grade_group_id` int, `power_grade` int, `lower_power` decimal(18,4), `upper_power` decimal(18,4));
CREATE TABLE IF NOT EXISTS `config_yield` (`LineName` varchar(191), `LineValue` varchar(191));
ALTER TABLE `New_WorkOrder_info`
  ADD COLUMN IF NOT EXISTS `ProcessGroupId` int,
  ADD COLUMN IF NOT EXISTS `area_code` varchar(191),
  ADD COLUMN IF NOT EXISTS `PowerGearRange2` varchar(191),
  ADD COLUMN IF NOT EXISTS `SerialCodeRule` varchar(191);
CREATE TABLE IF NOT EXISTS `config_power_current` (`power_grade_group_id` int, `power_grade` int, `current_grade` varchar(191), `lower_current` decimal(18,4), `upper_current` decimal(18,4));
CREATE TABLE IF NOT EXISTS `pallets_module_replace` (`pallet_nbr` varchar(191), `ori_serial_nbr` varchar(191), `new_serial_nbr` varchar(191), `create_date` datetime);
CREATE TABLE IF NOT EXISTS `pallets_del_his` (
  `pallet_nbr` varchar(191),
  `serial_nbr` varchar(191),
  `power_grade` varchar(191),
  `current_grade` varchar(191),
  `final_grade` varchar(191),
  `workorder` varchar(191),
  `del_time` datetime,
  `operator` varchar(191),
  `machine_name` varchar(191)
);

-- 综合直通率 (MesReport.Api ComprehensiveYieldDal, for the sp_report_ComprehensiveYield* and wh.sp_ComprehensiveYield* procedures): per area, process and hour, the modules through the process's stations (qty) and the QC records that send modules back to it (rework_qty), propor = rework_qty * 100 / qty.
CREATE OR REPLACE VIEW `v_report_yield_hourly` AS
SELECT m.area_code, m.process_code, m.hour_begin, hour(m.hour_begin) AS hour, m.qty, ifnull(n.qty, 0) AS rework_qty, cast(ifnull(n.qty, 0) * 100.0 / m.qty AS decimal(18, 2)) AS propor
FROM (SELECT w.area_code, c.process_code, cast(date_format(v.wks_visit_date, '%Y-%m-%d %H:00:00') AS datetime) AS hour_begin, count(DISTINCT v.serial_nbr) AS qty
    FROM trace_workstation_visit v JOIN config_workstation c ON c.wks_id = v.wks_id JOIN assembly_status s ON s.serial_nbr = v.serial_nbr JOIN wo_mfg w ON w.workorder = s.workorder
    GROUP BY w.area_code, c.process_code, hour_begin) m
LEFT JOIN (SELECT w.area_code, q.ReworkPorcessCode AS process_code, cast(date_format(q.create_date, '%Y-%m-%d %H:00:00') AS datetime) AS hour_begin, count(*) AS qty
    FROM qc_visit q JOIN assembly_status s ON s.serial_nbr = q.serial_nbr JOIN wo_mfg w ON w.workorder = s.workorder
    GROUP BY w.area_code, q.ReworkPorcessCode, hour_begin) n ON n.area_code = m.area_code AND n.process_code = m.process_code AND n.hour_begin = m.hour_begin;

-- 最终产出 (综合直通率-最终产出): each module at its last N50 visit, with the station's area and line; ok = 1 when it is 'G' with no QC visit and no defect (the rule of HomeBoardDal.GetStraightRate).
CREATE OR REPLACE VIEW `v_report_final_yield` AS
SELECT c.area_code, c.line_id, v.serial_nbr, max(v.wks_visit_date) AS visit_date
  , max(CASE WHEN s.serial_status = 'G' AND NOT EXISTS (SELECT 1 FROM qc_visit q WHERE q.serial_nbr = v.serial_nbr) AND NOT EXISTS (SELECT 1 FROM defects d WHERE d.serial_nbr = v.serial_nbr) THEN 1 ELSE 0 END) AS ok
FROM trace_workstation_visit v JOIN config_workstation c ON c.wks_id = v.wks_id LEFT JOIN assembly_status s ON s.serial_nbr = v.serial_nbr
WHERE c.process_code = 'N50'
GROUP BY c.area_code, c.line_id, v.serial_nbr;

-- 当前班次 (the window of ComprehensiveYieldDal.ComprehensiveYieldNew2): the df_shift_type row whose today's or yesterday's window (shift_time to end_time, next day when is_nextday = 1) holds now().
CREATE OR REPLACE VIEW `v_report_shift_now` AS
SELECT timestamp(d.d, s.shift_time) AS bt, timestamp(d.d + INTERVAL ifnull(s.is_nextday, 0) DAY, s.end_time) AS et
FROM df_shift_type s JOIN (SELECT curdate() AS d UNION SELECT curdate() - INTERVAL 1 DAY) d
WHERE now() >= timestamp(d.d, s.shift_time) AND now() < timestamp(d.d + INTERVAL ifnull(s.is_nextday, 0) DAY, s.end_time);

-- 综合直通率-替换时间 (ComprehensiveYieldDal.ComprehensiveYieldNewWithTime: HomeBoard 直通率/叠返率, ComprehensiveYieldWithTimeNew): hourly propor of M10, M15, N50 in the area between the two times; callers may wrap the values in quotes.
CREATE OR REPLACE PROCEDURE `sp_report_ComprehensiveYieldWithTime` (IN v_areacode varchar(50), IN v_begintime varchar(50), IN v_endtime varchar(50))
SELECT area_code, process_code, hour, propor FROM v_report_yield_hourly
WHERE area_code = replace(v_areacode, '''', '') AND process_code IN ('M10', 'M15', 'N50')
  AND hour_begin >= replace(v_begintime, '''', '') AND hour_begin <= replace(v_endtime, '''', '')
ORDER BY area_code, process_code, hour_begin;

-- 综合直通率-最终产出-替换时间 (ComprehensiveYieldDal.ComprehensiveYieldFinalYieldWithTime: HomeBoard, ComprehensiveYieldFinalYieldWithTimeNew): the area's modules at N50 between the two times (qty), those without QC or defect (ok_qty), propor = ok_qty * 100 / qty.
CREATE OR REPLACE PROCEDURE `sp_report_ComprehensiveYield_finalyieldWitnTime` (IN v_areacode varchar(50), IN v_begintime varchar(50), IN v_endtime varchar(50))
SELECT area_code, count(*) AS qty, sum(ok) AS ok_qty, cast(sum(ok) * 100.0 / count(*) AS decimal(18, 2)) AS propor FROM v_report_final_yield
WHERE area_code = replace(v_areacode, '''', '') AND visit_date >= replace(v_begintime, '''', '') AND visit_date <= replace(v_endtime, '''', '')
GROUP BY area_code;

-- 综合直通率-最终产出 (ComprehensiveYieldDal.ComprehensiveYieldFinalYieldNew, ComprehensiveYieldFinalYieldNew): as above for the current shift.
CREATE OR REPLACE PROCEDURE `sp_report_ComprehensiveYield_finalyield_Zy` (IN v_areacode varchar(50))
SELECT y.area_code, count(*) AS qty, sum(y.ok) AS ok_qty, cast(sum(y.ok) * 100.0 / count(*) AS decimal(18, 2)) AS propor
FROM v_report_final_yield y JOIN v_report_shift_now t ON y.visit_date >= t.bt AND y.visit_date < t.et
WHERE y.area_code = replace(v_areacode, '''', '')
GROUP BY y.area_code;

-- 综合直通率-最终产出 (ComprehensiveYieldDal.ComprehensiveYieldFinalYieldNewLine under the 蠡县英利 profile): as above.
CREATE OR REPLACE PROCEDURE `sp_report_ComprehensiveYield_finalyield` (IN v_areacode varchar(50))
SELECT y.area_code, count(*) AS qty, sum(y.ok) AS ok_qty, cast(sum(y.ok) * 100.0 / count(*) AS decimal(18, 2)) AS propor
FROM v_report_final_yield y JOIN v_report_shift_now t ON y.visit_date >= t.bt AND y.visit_date < t.et
WHERE y.area_code = replace(v_areacode, '''', '')
GROUP BY y.area_code;

-- 综合直通率-最终产出-线别 (ComprehensiveYieldDal.ComprehensiveYieldFinalYieldNewLine, ComprehensiveYieldFinalYieldLineNew): as above for one line of the area.
CREATE OR REPLACE PROCEDURE `sp_report_ComprehensiveYield_finalyield_Ln` (IN v_areacode varchar(50), IN v_lineid varchar(50))
SELECT y.area_code, y.line_id, count(*) AS qty, sum(y.ok) AS ok_qty, cast(sum(y.ok) * 100.0 / count(*) AS decimal(18, 2)) AS propor
FROM v_report_final_yield y JOIN v_report_shift_now t ON y.visit_date >= t.bt AND y.visit_date < t.et
WHERE y.area_code = replace(v_areacode, '''', '') AND y.line_id = replace(v_lineid, '''', '')
GROUP BY y.area_code, y.line_id;

-- MesReport.Api reports: tables and columns their queries read (FTP of EL images, stock-in log, laminator scanners, home board, fragment records, daily plan, BOM).
CREATE TABLE IF NOT EXISTS `FTPSetting` (`Sort` varchar(191), `Address` varchar(191), `Port` int, `Account` varchar(191), `Password` varchar(191));
CREATE TABLE IF NOT EXISTS `tstockinlog` (`palletno` varchar(191), `status` int, `createtime` datetime);
CREATE TABLE IF NOT EXISTS `df_laminate_config` (`wks_id` varchar(191), `scanner_id` varchar(191));
CREATE TABLE IF NOT EXISTS `HomeBoard` (`Id` int auto_increment primary key, `WorkShop` varchar(191), `CreateTime` datetime, `Type` varchar(191), `Value` longtext);
-- FragmentRecord's inserts give no column list, as SQL Server allows past the identity: Id is invisible to them.
CREATE TABLE IF NOT EXISTS `FragmentRecord` (
  `Id` int auto_increment primary key invisible,
  `StatisticsDate` datetime,
  `AreaCode` varchar(191),
  `ShiftType` int,
  `MaterialLoss` int,
  `MachineLoss` int,
  `StringLoss` int,
  `LaminatedCapacity` int,
  `CellCost` int,
  `FoldLoss` int,
  `FragmentRate` decimal(18,4),
  `TargetRate` decimal(18,4),
  `CreateTime` datetime,
  `ProductionLine` varchar(191),
  `PickingQuantity` int,
  `InputQuantity` int,
  `ArtificialLoss` int,
  `Yield` decimal(18,4)
);
CREATE TABLE IF NOT EXISTS `daily_production_qty` (`PlanDate` datetime, `PlanQty` int);
CREATE TABLE IF NOT EXISTS `config_bom` (`product_code` varchar(191), `bom_part_nbr` varchar(191), `part_type` varchar(191), `serial_requirement` decimal(18,4));
ALTER TABLE `rule_setcapacity` ADD COLUMN IF NOT EXISTS `id` int;

-- OneMesGroupReport reports: tables their queries read (班次, 编码规则, 订单类型, 条码下发, 转工单).
CREATE TABLE IF NOT EXISTS `ClassesTime` (`Id` int, `Classes` varchar(191));
CREATE TABLE IF NOT EXISTS `rule_CodeSectionConfig` (`CodingRule_Code` varchar(191), `CodeSection_Seq` int, `CodeSection_Lenght` int, `CodeSection_Decs` varchar(191), `CodeSection_Code` varchar(191));
CREATE TABLE IF NOT EXISTS `df_order_type` (`order_type` varchar(191), `descriptions` varchar(191));
CREATE TABLE IF NOT EXISTS `serial_Distribute_log` (`serial_nbr` varchar(191), `workorder` varchar(191), `request_time` datetime, `wks_id` varchar(191), `vid` varchar(191));
CREATE TABLE IF NOT EXISTS `serial_transwo_log` (`serial_nbr` varchar(191), `original_ex_wo` varchar(191), `new_ex_wo` varchar(191), `create_date` datetime, `username` varchar(191));

-- Read by MesGroup.Api's Open controller (the factory's system variables).
CREATE TABLE IF NOT EXISTS `system_variables` (`name` varchar(191), `value` varchar(191));
