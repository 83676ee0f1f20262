/*
 * Declares plain property classes that describe stored rows for serial-numbered units, pallets,
 * defects, lookup codes, logs and outbound records, with no behaviour of their own. The
 * DataAnnotations attributes carry all the rules. [Key] names the identifying property or
 * properties, and [Required] and [StringLength] bound text values for validation. [Column] either
 * renames a stored column or gives the order of the parts of a multi-property key. Several classes
 * repeat the same field list under different keys, so each must be edited on its own when a shared
 * field changes. No attribute here links one class to another, even where field names match.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Warehouse.Models.mesModel
{
    /// <summary>
    /// Row for one recorded defect, identified by the integer aiid. A null, empty or
    /// whitespace-only string in serial_nbr, wks_id, process_code or process_code_desc fails
    /// [Required] validation.
    /// </summary>
    public class defect
    {
        [Key]
        public int aiid { get; set; }

        [Required]
        [StringLength(30)]
        public string serial_nbr { get; set; }

        [Required]
        [StringLength(45)]
        public string wks_id { get; set; }
        /// <summary>
        /// create_date is a non-nullable DateTime, so an unset value reads as DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime create_date { get; set; }
        public int defect_type_id { get; set; }
        /// <summary>
        /// remark has no StringLength, so validation puts no upper bound on its length, and it has
        /// no [Required], so null is accepted.
        /// </summary>
        public string remark { get; set; }

        /// <summary>
        /// defect_position and according_std are optional but capped at 200 and 50 characters.
        /// </summary>
        [StringLength(200)]
        public string defect_position { get; set; }

        [StringLength(50)]
        public string according_std { get; set; }

        /// <summary>
        /// The property carries a leading underscore because operator is a C# keyword; [Column]
        /// keeps the stored column named operator.
        /// </summary>
        [Column("operator")]
        [StringLength(45)]
        public string _operator { get; set; }

        /// <summary>
        /// process_code and process_code_desc share the 20-character limit, so a 21-character
        /// description fails validation even though the code itself fits.
        /// </summary>
        [Required]
        [StringLength(20)]
        public string process_code { get; set; }

        [Required]
        [StringLength(20)]
        public string process_code_desc { get; set; }
    }

    /// <summary>
    /// Has the same properties and attributes as defect, field for field. The two are separate
    /// types, so a change to one leaves the other as it is.
    /// </summary>
    public class defects
    {
        [Key]
        public int aiid { get; set; }

        [Required]
        [StringLength(30)]
        public string serial_nbr { get; set; }

        [Required]
        [StringLength(45)]
        public string wks_id { get; set; }
        public DateTime create_date { get; set; }
        public int defect_type_id { get; set; }
        public string remark { get; set; }

        [StringLength(200)]
        public string defect_position { get; set; }

        [StringLength(50)]
        public string according_std { get; set; }

        [Column("operator")]
        [StringLength(45)]
        public string _operator { get; set; }

        [Required]
        [StringLength(20)]
        public string process_code { get; set; }

        [Required]
        [StringLength(20)]
        public string process_code_desc { get; set; }
    }

    /// <summary>
    /// Lookup row keyed by the string area_code. active_flag is a byte, so it holds 0 to 255 rather
    /// than a bool.
    /// </summary>
    public class df_areas
    {
        [Key]
        [StringLength(10)]
        public string area_code { get; set; }

        [StringLength(20)]
        public string descriptions { get; set; }

        [Required]
        [StringLength(20)]
        public string plant_code { get; set; }
        public byte active_flag { get; set; }
    }

    /// <summary>
    /// All three properties are marked [Key] with Order 0, 1 and 2, so a row is identified only by
    /// the full combination. Two rows with the same check_status but different comments are
    /// distinct keys.
    /// </summary>
    public class df_check_status
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(20)]
        public string check_status { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(100)]
        public string check_status_desc { get; set; }

        [Key]
        [Column(Order = 2)]
        [StringLength(50)]
        public string comments { get; set; }
    }

    /// <summary>
    /// Keyed by family_code of up to 20 characters. descriptions is required and limited to 45,
    /// while alias_name may be null.
    /// </summary>
    public class df_familys
    {
        [Key]
        [StringLength(20)]
        public string family_code { get; set; }

        [Required]
        [StringLength(45)]
        public string descriptions { get; set; }
        public byte active_flag { get; set; }

        [StringLength(20)]
        public string alias_name { get; set; }
    }

    /// <summary>
    /// Every property other than attribute_name is optional; string_value allows up to 45
    /// characters.
    /// </summary>
    public class df_instance_attribute
    {
        [Key]
        [StringLength(30)]
        public string attribute_name { get; set; }

        [StringLength(100)]
        public string attribute_desc { get; set; }

        [StringLength(30)]
        public string string_code { get; set; }

        [StringLength(45)]
        public string string_value { get; set; }
    }

    /// <summary>
    /// Keyed by a line_id of at most 5 characters, with a required area_code of the same limit.
    /// </summary>
    public class df_lines
    {
        [Key]
        [StringLength(5)]
        public string line_id { get; set; }

        [StringLength(20)]
        public string descriptions { get; set; }

        [Required]
        [StringLength(5)]
        public string area_code { get; set; }
        public byte active_flag { get; set; }
        /// <summary>
        /// TargetCapacity is a byte, so the largest value it can store is 255; a target of 300
        /// would overflow it.
        /// </summary>
        public byte TargetCapacity { get; set; }
    }

    /// <summary>
    /// Lookup keyed by a 45-character miscellaneous_id, with a required description of the same
    /// limit.
    /// </summary>
    public class df_miscellaneous
    {
        [Key]
        [StringLength(45)]
        public string miscellaneous_id { get; set; }

        [Required]
        [StringLength(45)]
        public string miscellaneous_desc { get; set; }
        public byte active_flag { get; set; }
    }

    public class df_order_type
    {
        [Key]
        [StringLength(20)]
        public string order_type { get; set; }

        [Required]
        [StringLength(45)]
        public string descriptions { get; set; }
    }

    /// <summary>
    /// The numeric pallet_station and its description together form the key (Order 0 then 1), so
    /// the same station number can appear with different descriptions.
    /// </summary>
    public class df_pallet_station
    {
        [Key]
        [Column(Order = 0)]
        public byte pallet_station { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(100)]
        public string pallet_station_desc { get; set; }
    }

    /// <summary>
    /// Keyed by a byte, so only the 256 values 0 to 255 are available as keys.
    /// </summary>
    public class df_pallet_status
    {
        [Key]
        public byte pallet_status { get; set; }

        [Required]
        [StringLength(45)]
        public string pallet_status_desc { get; set; }
    }

    /// <summary>
    /// active_flag and batch_visit_flag are byte? here and may be null. process_seq is a
    /// non-nullable byte and reads 0 when unset.
    /// </summary>
    public class df_processes
    {
        [Key]
        [StringLength(20)]
        public string process_code { get; set; }

        [StringLength(20)]
        public string descriptions { get; set; }
        public byte? active_flag { get; set; }
        public byte? batch_visit_flag { get; set; }
        public byte process_seq { get; set; }
    }

    public class df_serial_status
    {
        [Key]
        [StringLength(5)]
        public string serial_status { get; set; }

        [Required]
        [StringLength(45)]
        public string descriptions { get; set; }
        public byte active_flag { get; set; }
    }

    /// <summary>
    /// Keyed by a byte shift_type. shift_time is a required string of up to 45 characters, so the
    /// time is held as text rather than as DateTime or TimeSpan.
    /// </summary>
    public class df_shift_type
    {
        [Key]
        public byte shift_type { get; set; }

        [Required]
        [StringLength(20)]
        public string descriptions { get; set; }
        public byte active_flag { get; set; }

        [Required]
        [StringLength(45)]
        public string shift_time { get; set; }
    }

    /// <summary>
    /// source_id is Int16, giving a key range of -32768 to 32767. source_value allows up to 255
    /// characters, the longest limit among the lookup classes here.
    /// </summary>
    public class df_source
    {
        [Key]
        public Int16 source_id { get; set; }

        [Required]
        [StringLength(45)]
        public string source_group_name { get; set; }

        [Required]
        [StringLength(45)]
        public string source_group_desc { get; set; }

        [Required]
        [StringLength(45)]
        public string source_desc { get; set; }

        [Required]
        [StringLength(255)]
        public string source_value { get; set; }

        /// <summary>
        /// snd_group is the only optional string in this class.
        /// </summary>
        [StringLength(45)]
        public string snd_group { get; set; }
        public byte active_flag { get; set; }
    }

    /// <summary>
    /// Keyed by a 45-character source_group_name, the same limit as the field of that name in
    /// df_source.
    /// </summary>
    public class df_source_group
    {
        [Key]
        [StringLength(45)]
        public string source_group_name { get; set; }

        [Required]
        [StringLength(45)]
        public string source_group_desc { get; set; }
        public byte active_flag { get; set; }
    }

    /// <summary>
    /// Keyed by a byte container_status, with a required description of up to 45 characters.
    /// </summary>
    public class df_status_container
    {
        [Key]
        public byte container_status { get; set; }

        [Required]
        [StringLength(45)]
        public string status_value_desc { get; set; }
    }

    /// <summary>
    /// visit_type and visit_type_desc together form the key, in that order, so a visit type paired
    /// with two different descriptions gives two keys.
    /// </summary>
    public class df_wks_visit_type
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(10)]
        public string visit_type { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(45)]
        public string visit_type_desc { get; set; }
    }

    public class df_wo_status
    {
        [Key]
        [StringLength(5)]
        public string wo_status { get; set; }

        [Required]
        [StringLength(45)]
        public string descriptions { get; set; }
        public byte active_flag { get; set; }
    }

    public class df_wo_type
    {
        [Key]
        [StringLength(20)]
        public string workorder_type { get; set; }

        [Required]
        [StringLength(45)]
        public string descriptions { get; set; }
    }

    /// <summary>
    /// error_msg is required but has no StringLength, so any non-blank message passes validation
    /// regardless of length.
    /// </summary>
    public class error_log
    {
        [Key]
        public int aiid { get; set; }

        [Required]
        [StringLength(45)]
        public string error_source { get; set; }

        [Required]
        public string error_msg { get; set; }
        public DateTime create_date { get; set; }
    }

    /// <summary>
    /// Only Id carries an attribute. WorkShop, Type and Value are unbounded, optional strings, so
    /// any numeric value must be stored as text in Value.
    /// </summary>
    public class HomeBoard
    {
        [Key]
        public int Id { get; set; }
        public string WorkShop { get; set; }
        public DateTime CreateTime { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Like HomeBoard, every field except the Id key is optional and unbounded; Param and Message
    /// accept text of any length.
    /// </summary>
    public class HomeBoardLog
    {
        [Key]
        public int Id { get; set; }
        public DateTime CreateTime { get; set; }
        public string Type { get; set; }
        public string Param { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// output_qty is Int16, so a single row can record at most 32767 units. shift_type is a byte,
    /// the same type as the df_shift_type key.
    /// </summary>
    public class labor_output
    {
        [Key]
        public int aiid { get; set; }

        /// <summary>
        /// Here the operator column is required and limited to 20 characters.
        /// </summary>
        [Column("operator")]
        [Required]
        [StringLength(20)]
        public string _operator { get; set; }

        [Required]
        [StringLength(45)]
        public string serial_nbr { get; set; }

        [Required]
        [StringLength(20)]
        public string wks_id { get; set; }
        public DateTime wks_visit_date { get; set; }
        public Int16 output_qty { get; set; }
        public byte shift_type { get; set; }
    }

    /// <summary>
    /// The key is the pair uuid (Order 0) and serial_nbr (Order 1), so the same serial number can
    /// be stored once per uuid. For example, one serial under two different uuid values gives two
    /// rows.
    /// </summary>
    public class oem_assembly
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(50)]
        public string uuid { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(30)]
        public string serial_nbr { get; set; }

        [Required]
        [StringLength(30)]
        public string pallet_nbr { get; set; }

        [Required]
        [StringLength(30)]
        public string workorder { get; set; }

        [Required]
        [StringLength(20)]
        public string product_code { get; set; }

        [Required]
        [StringLength(45)]
        public string schedule_nbr { get; set; }

        [Required]
        [StringLength(5)]
        public string serial_status { get; set; }

        [Required]
        [StringLength(10)]
        public string exterior_grade { get; set; }

        [Required]
        [StringLength(10)]
        public string el_grade { get; set; }

        [Required]
        [StringLength(10)]
        public string final_grade { get; set; }
        /// <summary>
        /// power_grade is Int16, while the grade fields beside it are strings of up to 10
        /// characters.
        /// </summary>
        public Int16 power_grade { get; set; }

        [Required]
        [StringLength(10)]
        public string current_grade { get; set; }
        /// <summary>
        /// The measured values pmax through ipm are non-nullable decimals and read 0 when unset.
        /// env_temp and surf_temp are decimal? and stay null when absent.
        /// </summary>
        public decimal pmax { get; set; }
        public decimal voc { get; set; }
        public decimal isc { get; set; }
        public decimal ff { get; set; }
        public decimal vpm { get; set; }
        public decimal ipm { get; set; }
        public decimal? env_temp { get; set; }
        public decimal? surf_temp { get; set; }
        /// <summary>
        /// status_flag appears only in this class among the three assembly classes.
        /// </summary>
        public byte status_flag { get; set; }
        /// <summary>
        /// rs, rsh and eff are nullable binary floats rather than decimals, so their stored values
        /// may not match decimal input exactly.
        /// </summary>
        public float? rs { get; set; }
        public float? rsh { get; set; }
        public float? eff { get; set; }
    }

    /// <summary>
    /// Keyed by serial_nbr alone, so there is at most one row per serial number. It adds plant_id,
    /// machine_name, create_user and create_date to the oem_assembly fields, and drops uuid and
    /// status_flag.
    /// </summary>
    public class oem_assemblies
    {
        [Key]
        [StringLength(30)]
        public string serial_nbr { get; set; }

        [Required]
        [StringLength(30)]
        public string pallet_nbr { get; set; }

        [Required]
        [StringLength(20)]
        public string plant_id { get; set; }

        [Required]
        [StringLength(50)]
        public string machine_name { get; set; }

        [Required]
        [StringLength(30)]
        public string create_user { get; set; }
        public DateTime create_date { get; set; }

        [Required]
        [StringLength(30)]
        public string workorder { get; set; }

        [Required]
        [StringLength(20)]
        public string product_code { get; set; }

        [Required]
        [StringLength(45)]
        public string schedule_nbr { get; set; }

        [Required]
        [StringLength(5)]
        public string serial_status { get; set; }

        [Required]
        [StringLength(10)]
        public string exterior_grade { get; set; }

        [Required]
        [StringLength(10)]
        public string el_grade { get; set; }

        [Required]
        [StringLength(10)]
        public string final_grade { get; set; }
        public Int16 power_grade { get; set; }

        [Required]
        [StringLength(10)]
        public string current_grade { get; set; }
        public decimal pmax { get; set; }
        public decimal voc { get; set; }
        public decimal isc { get; set; }
        public decimal ff { get; set; }
        public decimal vpm { get; set; }
        public decimal ipm { get; set; }
        public decimal? env_temp { get; set; }
        public decimal? surf_temp { get; set; }
        public float? rs { get; set; }
        public float? rsh { get; set; }
        public float? eff { get; set; }
    }

    /// <summary>
    /// Uses an Int64 surrogate key, aiid, so uuid and serial_nbr are plain required fields. The key
    /// itself does not stop the same serial from appearing in many rows.
    /// </summary>
    public class oem_assembly_2
    {
        [Key]
        public Int64 aiid { get; set; }

        [Required]
        [StringLength(20)]
        public string plant_id { get; set; }

        [Required]
        [StringLength(50)]
        public string machine_name { get; set; }

        [Required]
        [StringLength(30)]
        public string create_user { get; set; }
        public DateTime create_date { get; set; }

        [Required]
        [StringLength(50)]
        public string uuid { get; set; }

        [Required]
        [StringLength(30)]
        public string serial_nbr { get; set; }

        [Required]
        [StringLength(30)]
        public string pallet_nbr { get; set; }

        [Required]
        [StringLength(30)]
        public string workorder { get; set; }

        [Required]
        [StringLength(20)]
        public string product_code { get; set; }

        [Required]
        [StringLength(45)]
        public string schedule_nbr { get; set; }

        [Required]
        [StringLength(5)]
        public string serial_status { get; set; }

        [Required]
        [StringLength(10)]
        public string exterior_grade { get; set; }

        [Required]
        [StringLength(10)]
        public string el_grade { get; set; }

        [Required]
        [StringLength(10)]
        public string final_grade { get; set; }
        public Int16 power_grade { get; set; }

        [Required]
        [StringLength(10)]
        public string current_grade { get; set; }
        public decimal pmax { get; set; }
        public decimal voc { get; set; }
        public decimal isc { get; set; }
        public decimal ff { get; set; }
        public decimal vpm { get; set; }
        public decimal ipm { get; set; }
        public decimal? env_temp { get; set; }
        public decimal? surf_temp { get; set; }
        public float? rs { get; set; }
        public float? rsh { get; set; }
        public float? eff { get; set; }
    }

    /// <summary>
    /// Keyed by an Int64 aiid, so one serial_nbr can have any number of rows, each with its own
    /// visit_type.
    /// </summary>
    public class oem_assembly_control
    {
        [Key]
        public Int64 aiid { get; set; }

        [Required]
        [StringLength(30)]
        public string serial_nbr { get; set; }

        [Required]
        [StringLength(10)]
        public string visit_type { get; set; }

        [Required]
        [StringLength(50)]
        public string machine_name { get; set; }

        [Required]
        [StringLength(30)]
        public string create_user { get; set; }
        public DateTime create_date { get; set; }
        /// <summary>
        /// commonts has no attribute, so it is optional and unbounded. defect_location,
        /// defect_detail and confirm_user are optional but capped at 100, 100 and 50 characters.
        /// </summary>
        public string commonts { get; set; }

        [Required]
        [StringLength(10)]
        public string plant_id { get; set; }

        [Required]
        [StringLength(10)]
        public string final_grade { get; set; }

        [StringLength(100)]
        public string defect_location { get; set; }

        [StringLength(100)]
        public string defect_detail { get; set; }

        [StringLength(50)]
        public string confirm_user { get; set; }
    }

    /// <summary>
    /// Keyed by serial_nbr with a 10-character limit, so an 11-character serial fails validation
    /// for this class. last_update is non-nullable, like create_date.
    /// </summary>
    public class oem_assembly_status
    {
        [Key]
        [StringLength(10)]
        public string serial_nbr { get; set; }

        [Required]
        [StringLength(5)]
        public string serial_status { get; set; }

        [Required]
        [StringLength(10)]
        public string final_grade { get; set; }
        public DateTime create_date { get; set; }
        public DateTime last_update { get; set; }

        [Required]
        [StringLength(20)]
        public string plant_id { get; set; }

        [StringLength(100)]
        public string defect_location { get; set; }

        [StringLength(100)]
        public string defect_detail { get; set; }

        [StringLength(50)]
        public string confirm_user { get; set; }
    }

    /// <summary>
    /// Keyed by a 50-character uuid. close_date is DateTime?, so null is representable, unlike
    /// create_date, which always holds a value.
    /// </summary>
    public class oem_assembly_upload
    {
        [Key]
        [StringLength(50)]
        public string uuid { get; set; }
        public DateTime create_date { get; set; }

        [Required]
        [StringLength(30)]
        public string create_user { get; set; }

        [Required]
        [StringLength(50)]
        public string machine_name { get; set; }
        public DateTime? close_date { get; set; }
    }

    /// <summary>
    /// pallet_qty is a byte, capping the count per row at 255. The grade and status fields follow
    /// those of the assembly classes, with check_nbr and container_nbr added as required strings.
    /// </summary>
    public class oem_pallets
    {
        [Key]
        [StringLength(30)]
        public string pallet_nbr { get; set; }
        public byte pallet_qty { get; set; }

        [Required]
        [StringLength(20)]
        public string plant_id { get; set; }

        [Required]
        [StringLength(50)]
        public string machine_name { get; set; }

        [Required]
        [StringLength(30)]
        public string create_user { get; set; }
        public DateTime create_date { get; set; }
        public DateTime last_update { get; set; }

        [Required]
        [StringLength(30)]
        public string workorder { get; set; }

        [Required]
        [StringLength(20)]
        public string product_code { get; set; }

        [Required]
        [StringLength(45)]
        public string schedule_nbr { get; set; }

        [Required]
        [StringLength(5)]
        public string serial_status { get; set; }

        [Required]
        [StringLength(10)]
        public string exterior_grade { get; set; }

        [Required]
        [StringLength(10)]
        public string el_grade { get; set; }

        [Required]
        [StringLength(10)]
        public string final_grade { get; set; }
        public Int16 power_grade { get; set; }

        [Required]
        [StringLength(10)]
        public string current_grade { get; set; }

        [Required]
        [StringLength(50)]
        public string check_nbr { get; set; }

        [Required]
        [StringLength(20)]
        public string container_nbr { get; set; }
    }

    /// <summary>
    /// No property carries an attribute, so there is no declared key, required field or length
    /// limit. Both dates are non-nullable and default to DateTime.MinValue. power_grade is an int
    /// rather than the Int16 used by the assembly and pallet classes.
    /// </summary>
    public class OutBound
    {
        public int id { get; set; }
        public string pallet_nbr { get; set; }
        public int power_grade { get; set; }
        public string current_grade { get; set; }
        public string final_grade { get; set; }
        public string in_wks_id { get; set; }
        public string pallet_status { get; set; }
        public DateTime inboundDate { get; set; }
        public DateTime outboundDate { get; set; }
        public string outboundID { get; set; }
        public string outboundReason { get; set; }
        public string wks_id { get; set; }
    }
}
