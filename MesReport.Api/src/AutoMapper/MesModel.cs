/*
 * Declares empty classes in the AutoMapper, Dapper, Z.EntityFramework.Plus and
 * WebGrease.Extensions namespaces, so that the using directives above that name them resolve
 * inside this project, and declares empty types in a few other namespaces as well. mesModel is a
 * Dao subclass with one DbSet property per MES or MES Level2 model type, and it passes whatever
 * MesMain() returns to the Dao constructor. The attribute and validation types under
 * System.ComponentModel.DataAnnotations, its Schema namespace and System.Data.Entity.Validation
 * hold at most the values given to their constructors or property setters. NLog.LogManager hands
 * out a private logger whose Error method forwards text to Apewer.Logger.Write under a fixed
 * label.
 */
using AutoMapper;
using Dapper;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq.Expressions;
using WebGrease.Extensions;
using Warehouse.Models.mesLevel2;
using Warehouse.Models.level_elvovan;
using Z.EntityFramework.Plus;
using One.MesReport;

namespace AutoMapper
{
    /// <summary>
    /// It has no members, so code that names AutoMapper.ResolutionContext gets a type with nothing
    /// to call beyond what object provides; because it is public, it is visible outside this
    /// assembly too.
    /// </summary>
    [Obsolete]
    public class ResolutionContext
    {
        
    }
}

namespace Dapper
{
    /// <summary>
    /// A namespace exists once any type is declared in it, so this empty class is what lets using
    /// Dapper; resolve here and in whMSModel.cs and whModel.cs; with no access modifier, the class
    /// is internal.
    /// </summary>
    [Obsolete]
    class Class
    {

    }
}

namespace Warehouse
{
    /// <summary>
    /// Each virtual DbSet property gives access to entities of one model type: the Models.mesModel
    /// types come first and three more types follow under the Level2 heading. The parameterless
    /// constructor is the only constructor, so every instance receives the value MesMain() returns
    /// as its base constructor argument.
    /// </summary>
    [Obsolete]
    internal class mesModel : Dao
    {
        //MES数据
        public virtual DbSet<Models.mesModel.assembly_basis> assembly_basis { get; set; }
        public virtual DbSet<Models.mesModel.assembly_status> assembly_status { get; set; }
        public virtual DbSet<Models.mesModel.cfg_time_cnstrnt_by_wkstype> cfg_time_cnstrnt_by_wkstype { get; set; }
        public virtual DbSet<Models.mesModel.cfg_time_cnstrnt_by_wo> cfg_time_cnstrnt_by_wo { get; set; }
        public virtual DbSet<Models.mesModel.config_bom> config_bom { get; set; }
        public virtual DbSet<Models.mesModel.config_bom_mfg> config_bom_mfg { get; set; }
        public virtual DbSet<Models.mesModel.config_defect_group> config_defect_group { get; set; }
        public virtual DbSet<Models.mesModel.config_defect_type> config_defect_type { get; set; }
        public virtual DbSet<Models.mesModel.config_finalgrade> config_finalgrade { get; set; }
        public virtual DbSet<Models.mesModel.config_marklabels> config_marklabels { get; set; }
        public virtual DbSet<Models.mesModel.config_mat_bks> config_mat_bks { get; set; }
        public virtual DbSet<Models.mesModel.config_mat_cell> config_mat_cell { get; set; }
        public virtual DbSet<Models.mesModel.config_mat_eva> config_mat_eva { get; set; }
        public virtual DbSet<Models.mesModel.config_mat_frame> config_mat_frame { get; set; }
        public virtual DbSet<Models.mesModel.config_mat_glass> config_mat_glass { get; set; }
        public virtual DbSet<Models.mesModel.config_mat_jbox> config_mat_jbox { get; set; }
        public virtual DbSet<Models.mesModel.config_pack_rule> config_pack_rule { get; set; }
        public virtual DbSet<Models.mesModel.config_pack_rule_hist> config_pack_rule_hist { get; set; }
        public virtual DbSet<Models.mesModel.config_power> config_power { get; set; }
        public virtual DbSet<Models.mesModel.config_power_current> config_power_current { get; set; }
        public virtual DbSet<Models.mesModel.config_power_group> config_power_group { get; set; }
        public virtual DbSet<Models.mesModel.config_process> config_process { get; set; }
        public virtual DbSet<Models.mesModel.config_process_group> config_process_group { get; set; }
        public virtual DbSet<Models.mesModel.config_product_process> config_product_process { get; set; }
        public virtual DbSet<Models.mesModel.config_products> config_products { get; set; }
        public virtual DbSet<Models.mesModel.config_report_grade> config_report_grade { get; set; }
        public virtual DbSet<Models.mesModel.config_valid_supplier> config_valid_supplier { get; set; }
        public virtual DbSet<Models.mesModel.config_wks_attr_allowed> config_wks_attr_allowed { get; set; }
        public virtual DbSet<Models.mesModel.config_wo_grdcode> config_wo_grdcode { get; set; }
        public virtual DbSet<Models.mesModel.config_wo_pwrcode> config_wo_pwrcode { get; set; }
        public virtual DbSet<Models.mesModel.config_workstation> config_workstation { get; set; }
        public virtual DbSet<Models.mesModel.config_workstation_attribute> config_workstation_attribute { get; set; }
        public virtual DbSet<Models.mesModel.config_workstation_idle> config_workstation_idle { get; set; }
        /// <summary>
        /// The property name is plural while its entity type is defect, and HomeBoards does the
        /// same with HomeBoard, so these two names differ from their types where most properties
        /// here repeat the type name.
        /// </summary>
        public virtual DbSet<Models.mesModel.defect> defects { get; set; }
        public virtual DbSet<Models.mesModel.df_areas> df_areas { get; set; }
        public virtual DbSet<Models.mesModel.df_familys> df_familys { get; set; }
        public virtual DbSet<Models.mesModel.df_instance_attribute> df_instance_attribute { get; set; }
        public virtual DbSet<Models.mesModel.df_lines> df_lines { get; set; }
        public virtual DbSet<Models.mesModel.df_miscellaneous> df_miscellaneous { get; set; }
        public virtual DbSet<Models.mesModel.df_pallet_status> df_pallet_status { get; set; }
        public virtual DbSet<Models.mesModel.df_processes> df_processes { get; set; }
        public virtual DbSet<Models.mesModel.df_serial_status> df_serial_status { get; set; }
        public virtual DbSet<Models.mesModel.df_shift_type> df_shift_type { get; set; }
        public virtual DbSet<Models.mesModel.df_source> df_source { get; set; }
        public virtual DbSet<Models.mesModel.df_source_group> df_source_group { get; set; }
        public virtual DbSet<Models.mesModel.df_status_container> df_status_container { get; set; }
        public virtual DbSet<Models.mesModel.df_wo_status> df_wo_status { get; set; }
        public virtual DbSet<Models.mesModel.df_wo_type> df_wo_type { get; set; }
        public virtual DbSet<Models.mesModel.error_log> error_log { get; set; }
        public virtual DbSet<Models.mesModel.labor_output> labor_output { get; set; }
        public virtual DbSet<Models.mesModel.oem_assemblies> oem_assemblies { get; set; }
        public virtual DbSet<Models.mesModel.oem_assembly> oem_assembly { get; set; }
        public virtual DbSet<Models.mesModel.oem_assembly_2> oem_assembly_2 { get; set; }
        public virtual DbSet<Models.mesModel.oem_assembly_control> oem_assembly_control { get; set; }
        public virtual DbSet<Models.mesModel.oem_assembly_status> oem_assembly_status { get; set; }
        public virtual DbSet<Models.mesModel.oem_assembly_upload> oem_assembly_upload { get; set; }
        public virtual DbSet<Models.mesModel.oem_pallets> oem_pallets { get; set; }
        public virtual DbSet<Models.mesModel.pack_containers> pack_containers { get; set; }
        public virtual DbSet<Models.mesModel.pack_material_lot> pack_material_lot { get; set; }
        public virtual DbSet<Models.mesModel.pack_pallets> pack_pallets { get; set; }
        public virtual DbSet<Models.mesModel.pallets_check> pallets_check { get; set; }
        public virtual DbSet<Models.mesModel.pallets_check_deleted_hist> pallets_check_deleted_hist { get; set; }
        public virtual DbSet<Models.mesModel.pallets_deleted_hist> pallets_deleted_hist { get; set; }
        public virtual DbSet<Models.mesModel.pallets_module_replace> pallets_module_replace { get; set; }
        public virtual DbSet<Models.mesModel.pallets_recyclable> pallets_recyclable { get; set; }
        public virtual DbSet<Models.mesModel.qc_visit> qc_visit { get; set; }
        public virtual DbSet<Models.mesModel.rfid_readlog> rfid_readlog { get; set; }
        public virtual DbSet<Models.mesModel.rfid_writedlog> rfid_writedlog { get; set; }
        public virtual DbSet<Models.mesModel.seq_ctrl_assembly> seq_ctrl_assembly { get; set; }
        public virtual DbSet<Models.mesModel.seq_ctrl_assembly_jy> seq_ctrl_assembly_jy { get; set; }
        public virtual DbSet<Models.mesModel.seq_ctrl_assembly_oem> seq_ctrl_assembly_oem { get; set; }
        public virtual DbSet<Models.mesModel.seq_ctrl_checknbr> seq_ctrl_checknbr { get; set; }
        public virtual DbSet<Models.mesModel.seq_ctrl_container> seq_ctrl_container { get; set; }
        public virtual DbSet<Models.mesModel.seq_ctrl_container_jy> seq_ctrl_container_jy { get; set; }
        public virtual DbSet<Models.mesModel.seq_ctrl_container_oem> seq_ctrl_container_oem { get; set; }
        public virtual DbSet<Models.mesModel.seq_ctrl_material_lot> seq_ctrl_material_lot { get; set; }
        public virtual DbSet<Models.mesModel.seq_ctrl_pallet> seq_ctrl_pallet { get; set; }
        public virtual DbSet<Models.mesModel.seq_ctrl_pallet_jy> seq_ctrl_pallet_jy { get; set; }
        public virtual DbSet<Models.mesModel.seq_ctrl_pallet_oem> seq_ctrl_pallet_oem { get; set; }
        public virtual DbSet<Models.mesModel.seq_ctrl_wo> seq_ctrl_wo { get; set; }
        public virtual DbSet<Models.mesModel.seq_ctrl_wo_zx> seq_ctrl_wo_zx { get; set; }
        public virtual DbSet<Models.mesModel.trace_componnet_lot> trace_componnet_lot { get; set; }
        public virtual DbSet<Models.mesModel.trace_workstation_visit> trace_workstation_visit { get; set; }
        public virtual DbSet<Models.mesModel.valid_plant> valid_plant { get; set; }
        public virtual DbSet<Models.mesModel.wks_component> wks_component { get; set; }
        public virtual DbSet<Models.mesModel.wo_material_issue> wo_material_issue { get; set; }
        public virtual DbSet<Models.mesModel.wo_mfg> wo_mfg { get; set; }
        public virtual DbSet<Models.mesModel.wo_miscellaneous> wo_miscellaneous { get; set; }
        public virtual DbSet<Models.mesModel.df_check_status> df_check_status { get; set; }
        public virtual DbSet<Models.mesModel.df_pallet_station> df_pallet_station { get; set; }
        public virtual DbSet<Models.mesModel.df_wks_visit_type> df_wks_visit_type { get; set; }
        public virtual DbSet<Models.mesModel.pallets_check_temp> pallets_check_temp { get; set; }
        public virtual DbSet<Models.mesModel.df_order_type> df_order_type { get; set; }
        public virtual DbSet<Models.mesModel.config_bom_id> config_bom_id { get; set; }
        public virtual DbSet<Models.mesModel.HomeBoard> HomeBoards { get; set; }
        
        public virtual DbSet<Models.mesModel.OutBound> OutBound { get; set; }

        public virtual DbSet<Models.mesModel.config_yield> config_yield { get; set; }
        public virtual DbSet<Models.mesModel.pc_config> pc_config { get; set; }

        //MES Level2 
        public virtual DbSet<laminate> laminate { get; set; }
        public virtual DbSet<laminate_hist> laminate_hist { get; set; }
        /// <summary>
        /// The property name return_value does not follow its entity type separator_request_log, so
        /// code that reaches these entities must use return_value rather than a name derived from
        /// the type.
        /// </summary>
        public virtual DbSet<separator_request_log> return_value { get; set; }

        /// <summary>
        /// MesMain() is called in the constructor initializer, so it must be static and reachable
        /// from mesModel; it runs on every construction, before the constructor body, and its
        /// result goes straight to the Dao base constructor.
        /// </summary>
        public mesModel() : base(MesMain()) { }
    }

   


}

namespace System.Data.Entity
{
    /// <summary>
    /// The rest of this class stands in One/MesReport/Dao.DbSet.cs. If EntityFramework is also
    /// referenced, this source declaration takes precedence within the project, with compiler
    /// warning CS0436.
    /// </summary>
    [Obsolete]
    internal partial class DbSet<T>
    {

    }
}

namespace Z.EntityFramework.Plus
{
    /// <summary>
    /// Has no members; it exists so that using Z.EntityFramework.Plus; at the top of this file
    /// resolves.
    /// </summary>
    [Obsolete]
    class Class
    {

    }
}

namespace WebGrease.Extensions
{
    /// <summary>
    /// Plays the same role for using WebGrease.Extensions; above and adds no extension methods,
    /// whatever the namespace name suggests.
    /// </summary>
    [Obsolete]
    class Class
    {

    }
}

namespace OfficeOpenXml.FormulaParsing.Excel.Functions.Numeric
{
    /// <summary>
    /// None of the using directives in these files name this namespace; the empty class only makes
    /// the namespace exist.
    /// </summary>
    [Obsolete]
    class Class
    {

    }
}

namespace System.Linq {
    /// <summary>
    /// Declared in System.Linq but holds no extension methods, so it adds nothing to LINQ queries;
    /// as a static class it cannot be instantiated.
    /// </summary>
    [Obsolete]
    static class Extensions {
    }
}

namespace System.Data.Entity.Validation
{
    /// <summary>
    /// Derives from Exception and declares no constructor, so only the implicit parameterless one
    /// exists, and a new instance carries the default Exception message and no inner exception.
    /// </summary>
    [Obsolete]
    internal class DbEntityValidationException : Exception
    {
        [Obsolete]
        public IEnumerable<DbEntityValidationResult> EntityValidationErrors { get; }
    }

    /// <summary>
    /// Pairs with DbEntityValidationException: each result exposes its errors through a get-only
    /// ValidationErrors collection, which cannot be reassigned from outside.
    /// </summary>
    [Obsolete]
    internal class DbEntityValidationResult
    {
        [Obsolete]
        public ICollection<DbValidationError> ValidationErrors { get; }
    }

    /// <summary>
    /// An instance cannot change once built, because both properties are get-only and are set only
    /// in the constructor.
    /// </summary>
    [Obsolete]
    internal class DbValidationError
    {
        /// <summary>
        /// Copies both arguments as given, with no null or empty check; for example, new
        /// DbValidationError("Name", "required") reads back PropertyName "Name" and ErrorMessage
        /// "required".
        /// </summary>
        [Obsolete]
        public DbValidationError(string propertyName, string errorMessage)
        {
            PropertyName = propertyName;
            ErrorMessage = errorMessage;
        }

        [Obsolete]
        public string PropertyName { get; }

        [Obsolete]
        public string ErrorMessage { get; }
    }
}

namespace System.ComponentModel.DataAnnotations
{
    /// <summary>
    /// A marker attribute with no members: applying [Key] only tags the member and records nothing
    /// else.
    /// </summary>
    [Obsolete]
    internal class KeyAttribute : Attribute
    {
    }

    /// <summary>
    /// A marker like KeyAttribute: [Required] carries no data.
    /// </summary>
    [Obsolete]
    internal class RequiredAttribute : Attribute
    {
    }

    /// <summary>
    /// The int constructor is its only constructor, so every [StringLength] usage must pass a
    /// length, for example [StringLength(50)].
    /// </summary>
    [Obsolete]
    internal class StringLengthAttribute : Attribute
    {
        [Obsolete]
        public StringLengthAttribute(int length)
        {
        }
    }
}

namespace System.ComponentModel.DataAnnotations.Schema
{
    [Obsolete]
    internal class ColumnAttribute : Attribute
    {
        /// <summary>
        /// The optional name lets [Column] appear bare as well as with a name. The name, Order and
        /// TypeName keep their values.
        /// </summary>
        [Obsolete]
        public ColumnAttribute(string name = null)
        {
            Name = name;
        }

        [Obsolete]
        public string Name { get; }

        /// <summary>
        /// It is settable, so it can be given as a named argument: [Column("id", Order = 1)] yields
        /// Name "id" and Order 1, and when Order is omitted it stays 0.
        /// </summary>
        [Obsolete]
        public int Order { get; set; }

        /// <summary>
        /// Also usable as a named argument, and null unless set, for example [Column(TypeName =
        /// "varchar")].
        /// </summary>
        [Obsolete]
        public string TypeName { get; set; }
    }

    /// <summary>
    /// Its single constructor requires an option, so a bare [DatabaseGenerated] does not compile;
    /// the value is stored unchanged in a get-only property of the same name.
    /// </summary>
    [Obsolete]
    internal class DatabaseGeneratedAttribute : Attribute
    {
        [Obsolete]
        public DatabaseGeneratedAttribute(DatabaseGeneratedOption databaseGeneratedOption)
        {
            DatabaseGeneratedOption = databaseGeneratedOption;
        }

        [Obsolete]
        public DatabaseGeneratedOption DatabaseGeneratedOption { get; }
    }

    /// <summary>
    /// Unlike ColumnAttribute, the name parameter has no default, so every [Table] usage must
    /// supply a name, which is stored as given, null included.
    /// </summary>
    [Obsolete]
    internal class TableAttribute : Attribute
    {
        [Obsolete]
        public TableAttribute(string tableName)
        {
            Name = tableName;
        }

        [Obsolete]
        public string Name { get; }
    }
}

namespace NLog
{
    /// <summary>
    /// Internal, so only this assembly sees this LogManager, and it offers a single factory method.
    /// </summary>
    [Obsolete]
    internal class LogManager
    {

        /// <summary>
        /// It ignores the calling class: it captures no type name and builds a new private NLog
        /// instance on every call, so loggers are neither cached nor told apart by class.
        /// </summary>
        [Obsolete]
        public static ILogger GetCurrentClassLogger()
        {
            return new NLog();
        }

        /// <summary>
        /// Inside LogManager the simple name NLog binds to this nested class rather than to the
        /// enclosing namespace, which is why new NLog() above builds this type.
        /// </summary>
        private class NLog : ILogger
        {
            internal string sender;

            /// <summary>
            /// This is the class's only logging method; it passes text unchanged, with the fixed
            /// label "NLog Error" as the first argument, so messages from every caller share the
            /// same label.
            /// </summary>
            public void Error(string text)
            {
                Apewer.Logger.Write("NLog Error", text);
            }
        }
    }
}
