/*
 * An [Obsolete] Dao subclass whose only content is 93 virtual DbSet properties, each typed by an
 * entity class from Warehouse.Models.mesMysqlModel. It has no methods or query logic; code reads
 * and writes rows through these sets on an instance. Every use of the type raises a compiler
 * warning because of the attribute. Most properties share their entity type's name, and the ones
 * that differ are noted where they occur.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
using Warehouse.Models.mesMysqlModel;
using Apewer;
using One.MesReport;

namespace Warehouse
{
    [Obsolete]
    class mymesModel : Dao
    {
        public mymesModel() : base(null)
        {
        }
        /// <summary>
        /// Each set is public, virtual and settable, so a derived class or test double can override
        /// or replace it. A new table takes one more line in this form, with its entity class in
        /// the mesMysqlModel namespace so the using above resolves it.
        /// </summary>
        public virtual DbSet<config_active_type> config_active_type { get; set; }
        public virtual DbSet<config_appearance_el_grade> config_appearance_el_grade { get; set; }
        public virtual DbSet<config_btn_right> config_btn_right { get; set; }
        public virtual DbSet<config_btn_user> config_btn_user { get; set; }
        public virtual DbSet<config_defect_group> config_defect_group { get; set; }
        public virtual DbSet<config_defect_reason> config_defect_reason { get; set; }
        public virtual DbSet<config_defect_worksite> config_defect_worksite { get; set; }
        public virtual DbSet<config_permission> config_permission { get; set; }
        /// <summary>
        /// The df_ sets start here, run in name order through df_worksite_list and keep their type
        /// names unchanged.
        /// </summary>
        public virtual DbSet<df_banci> df_banci { get; set; }
        public virtual DbSet<df_bom_basic> df_bom_basic { get; set; }
        public virtual DbSet<df_bom_material_mapping> df_bom_material_mapping { get; set; }
        public virtual DbSet<df_cell_grade> df_cell_grade { get; set; }
        public virtual DbSet<df_config_condition_linkage> df_config_condition_linkage { get; set; }
        public virtual DbSet<df_config_data> df_config_data { get; set; }
        public virtual DbSet<df_config_functions> df_config_functions { get; set; }
        public virtual DbSet<df_controlbasic> df_controlbasic { get; set; }
        public virtual DbSet<df_controlgroup> df_controlgroup { get; set; }
        /// <summary>
        /// df_controlgroup_n2m, like the df_usergroup n2m sets below, is a separate entity type
        /// from df_controlgroup and df_usergroup, so each is queried through its own property.
        /// </summary>
        public virtual DbSet<df_controlgroup_n2m> df_controlgroup_n2m { get; set; }
        public virtual DbSet<df_dept_info> df_dept_info { get; set; }
        public virtual DbSet<df_el_backup_folder> df_el_backup_folder { get; set; }
        public virtual DbSet<df_el_storageconfig> df_el_storageconfig { get; set; }
        public virtual DbSet<df_eqp_info> df_eqp_info { get; set; }
        public virtual DbSet<df_eqp_paraconfig> df_eqp_paraconfig { get; set; }
        public virtual DbSet<df_eqp_type> df_eqp_type { get; set; }
        public virtual DbSet<df_eqpstatus_info> df_eqpstatus_info { get; set; }
        public virtual DbSet<df_functions> df_functions { get; set; }
        public virtual DbSet<df_makecoderule> df_makecoderule { get; set; }
        public virtual DbSet<df_material_basic> df_material_basic { get; set; }
        public virtual DbSet<df_module_power> df_module_power { get; set; }
        public virtual DbSet<df_nameplate_data> df_nameplate_data { get; set; }
        public virtual DbSet<df_powersetting> df_powersetting { get; set; }
        public virtual DbSet<df_qtime_config> df_qtime_config { get; set; }
        public virtual DbSet<df_report_condition> df_report_condition { get; set; }
        public virtual DbSet<df_user_usergroup> df_user_usergroup { get; set; }
        public virtual DbSet<df_userbasic> df_userbasic { get; set; }
        public virtual DbSet<df_usergroup> df_usergroup { get; set; }
        public virtual DbSet<df_usergroup_controlgroup_n2m> df_usergroup_controlgroup_n2m { get; set; }
        public virtual DbSet<df_usergroup_n2m> df_usergroup_n2m { get; set; }
        public virtual DbSet<df_usergroup_pn2m> df_usergroup_pn2m { get; set; }
        public virtual DbSet<df_wo_bom_issue_basic> df_wo_bom_issue_basic { get; set; }
        public virtual DbSet<df_wo_bom_issue_detail> df_wo_bom_issue_detail { get; set; }
        public virtual DbSet<df_wo_info> df_wo_info { get; set; }
        public virtual DbSet<df_workflow> df_workflow { get; set; }
        /// <summary>
        /// df_workflow and df_workflow_copy are distinct types with distinct sets; nothing in this
        /// class links them.
        /// </summary>
        public virtual DbSet<df_workflow_copy> df_workflow_copy { get; set; }
        public virtual DbSet<df_worksite_list> df_worksite_list { get; set; }
        /// <summary>
        /// The property is exceptions while the type is exception, so queries use the plural name;
        /// languages below follows the same pattern.
        /// </summary>
        public virtual DbSet<exception> exceptions { get; set; }
        public virtual DbSet<if_e2m_material_issue_info> if_e2m_material_issue_info { get; set; }
        public virtual DbSet<if_e2m_workorder_info> if_e2m_workorder_info { get; set; }
        public virtual DbSet<language> languages { get; set; }
        /// <summary>
        /// The property lotbasis adds an s to the type lotbasi; code reading these rows refers to
        /// lotbasis.
        /// </summary>
        public virtual DbSet<lotbasi> lotbasis { get; set; }
        public virtual DbSet<permission_groupfunction> permission_groupfunction { get; set; }
        public virtual DbSet<permission_usergroup> permission_usergroup { get; set; }
        public virtual DbSet<release_info> release_info { get; set; }
        /// <summary>
        /// rolepermissions and roles pluralize their types rolepermission and role, unlike the df_
        /// and rt_ properties that keep the type name.
        /// </summary>
        public virtual DbSet<rolepermission> rolepermissions { get; set; }
        public virtual DbSet<role> roles { get; set; }
        /// <summary>
        /// The rt_ sets also use their type names unchanged as property names.
        /// </summary>
        public virtual DbSet<rt_cell_distribute> rt_cell_distribute { get; set; }
        public virtual DbSet<rt_container_basicinfo> rt_container_basicinfo { get; set; }
        public virtual DbSet<rt_eqp_flash> rt_eqp_flash { get; set; }
        public virtual DbSet<rt_iv_filepath> rt_iv_filepath { get; set; }
        public virtual DbSet<rt_lot_cy_position> rt_lot_cy_position { get; set; }
        public virtual DbSet<rt_material_eqp_binding> rt_material_eqp_binding { get; set; }
        public virtual DbSet<rt_material_lot_info> rt_material_lot_info { get; set; }
        public virtual DbSet<rt_mid_flash> rt_mid_flash { get; set; }
        public virtual DbSet<rt_mid_flash_label_imp> rt_mid_flash_label_imp { get; set; }
        public virtual DbSet<rt_mid_packing> rt_mid_packing { get; set; }
        /// <summary>
        /// rt_mid_packing_his, like rt_pallet_info_his and df_module_power_his, is its own type and
        /// set beside the same-named set without the suffix; this class copies no rows between
        /// them.
        /// </summary>
        public virtual DbSet<rt_mid_packing_his> rt_mid_packing_his { get; set; }
        public virtual DbSet<rt_pallet_holdrelease_info> rt_pallet_holdrelease_info { get; set; }
        public virtual DbSet<rt_pallet_info> rt_pallet_info { get; set; }
        public virtual DbSet<rt_pallet_info_his> rt_pallet_info_his { get; set; }
        public virtual DbSet<rt_prefix_lastcount> rt_prefix_lastcount { get; set; }
        public virtual DbSet<rt_processpic_info> rt_processpic_info { get; set; }
        public virtual DbSet<rt_rfid_readlog> rt_rfid_readlog { get; set; }
        public virtual DbSet<rt_rfid_writedlog> rt_rfid_writedlog { get; set; }
        public virtual DbSet<rt_user_ipmapping> rt_user_ipmapping { get; set; }
        public virtual DbSet<rt_worksite_clean> rt_worksite_clean { get; set; }
        public virtual DbSet<rt_worksite_common> rt_worksite_common { get; set; }
        public virtual DbSet<rt_worksite_detail> rt_worksite_detail { get; set; }
        public virtual DbSet<rt_worksite_frame> rt_worksite_frame { get; set; }
        public virtual DbSet<rt_worksite_fullqc> rt_worksite_fullqc { get; set; }
        public virtual DbSet<rt_worksite_laminate> rt_worksite_laminate { get; set; }
        public virtual DbSet<rt_worksite_laminateqc> rt_worksite_laminateqc { get; set; }
        public virtual DbSet<rt_worksite_layup> rt_worksite_layup { get; set; }
        public virtual DbSet<rt_worksite_weld> rt_worksite_weld { get; set; }
        /// <summary>
        /// userpermissions, userpreferences, userroles and users all pluralize their types.
        /// </summary>
        public virtual DbSet<userpermission> userpermissions { get; set; }
        public virtual DbSet<userpreference> userpreferences { get; set; }
        public virtual DbSet<userrole> userroles { get; set; }
        public virtual DbSet<user> users { get; set; }
        public virtual DbSet<yd9860_data> yd9860_data { get; set; }
        /// <summary>
        /// These last five sets fall outside the name order of the list above; declaration order
        /// does not change how a set behaves.
        /// </summary>
        public virtual DbSet<barcode_rework> barcode_rework { get; set; }
        public virtual DbSet<df_module_power_his> df_module_power_his { get; set; }
        public virtual DbSet<rt_mid_flash_label> rt_mid_flash_label { get; set; }
        public virtual DbSet<rt_module_audithistory> rt_module_audithistory { get; set; }
        /// <summary>
        /// versioninfoes is the type name versioninfo with es appended.
        /// </summary>
        public virtual DbSet<versioninfo> versioninfoes { get; set; }
    }
}
