/*
 * Maps warehouse tables for containers, pallets, storage locations, stock movements and user, role
 * and permission access through data annotations. Users link to roles through tuserrole rows and
 * roles link to permissions through trolepermission rows, each side holding a virtual collection
 * that its constructor starts empty. The stock log classes refer to locations, conditions and
 * stock-in entries only by numeric ids of matching types, with no navigation properties. Table
 * names carry no schema prefix, and trole, trolepermission, tuser and tuserrole have no [Table]
 * attribute at all.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.whMS
{
    [Table("tcontainerpallet")]
    public class tcontainerpallet
    {
        /// <summary>
        /// id has no [Key] attribute, so the key comes from the id naming convention or the context
        /// configuration; the same holds for the other classes keyed by id.
        /// </summary>
        public long id { get; set; }

        [StringLength(45)]
        public string containerno { get; set; }

        [StringLength(45)]
        public string palletno { get; set; }

        [Required]
        [StringLength(45)]
        public string createuser { get; set; }

        /// <summary>
        /// createtime is non-nullable and defaults to DateTime.MinValue when not set, unlike
        /// tlocationcondition.createtime, which allows null.
        /// </summary>
        public DateTime createtime { get; set; }

        [StringLength(45)]
        public string status { get; set; }

        public int? subid { get; set; }
    }

    [Table("tdelcontainerlog")]
    public class tdelcontainerlog
    {
        public long id { get; set; }

        [Required]
        [StringLength(45)]
        public string pallet { get; set; }

        [Required]
        [StringLength(45)]
        public string container { get; set; }

        [Required]
        [StringLength(45)]
        public string createuser { get; set; }

        public DateTime createtime { get; set; }

        [StringLength(45)]
        public string remark { get; set; }
    }

    [Table("tlocationcondition")]
    public class tlocationcondition
    {
        public long id { get; set; }

        /// <summary>
        /// storagelocationid is an int like tstoragelocation.id but nullable here, so a condition
        /// row can exist without a location.
        /// </summary>
        public int? storagelocationid { get; set; }

        [StringLength(45)]
        public string powergrade { get; set; }

        [StringLength(45)]
        public string color { get; set; }

        [StringLength(45)]
        public string igrade { get; set; }

        [StringLength(45)]
        public string celltype { get; set; }

        [StringLength(45)]
        public string finalgrade { get; set; }

        [StringLength(45)]
        public string cellqty { get; set; }

        [StringLength(45)]
        public string frame { get; set; }

        [StringLength(45)]
        public string jbox { get; set; }

        [StringLength(45)]
        public string bartype { get; set; }

        [StringLength(45)]
        public string modulespec { get; set; }

        /// <summary>
        /// status is capped at one character, unlike the 45-character text fields around it.
        /// </summary>
        [StringLength(1)]
        public string status { get; set; }

        [StringLength(45)]
        public string createuser { get; set; }

        public DateTime? createtime { get; set; }
    }

    [Table("tmovestocklog")]
    public class tmovestocklog
    {
        public long id { get; set; }

        [Required]
        [StringLength(45)]
        public string pallet { get; set; }

        /// <summary>
        /// Both location ids are non-nullable ints of the same type as tstoragelocation.id, so
        /// every move row records a source and a target.
        /// </summary>
        public int oldstoragelocationid { get; set; }

        public int newstoragelocationid { get; set; }

        [StringLength(45)]
        public string container { get; set; }

        [Required]
        [StringLength(45)]
        public string createuser { get; set; }

        public DateTime createtime { get; set; }

        [StringLength(45)]
        public string remark { get; set; }

        /// <summary>
        /// stockinlogid is a long like tstockinlog.id but has no navigation property, so any link
        /// to the stock-in entry has to be joined by query.
        /// </summary>
        public long stockinlogid { get; set; }
    }

    [Table("tpermission")]
    public class tpermission
    {
        /// <summary>
        /// Unlike the wh-schema permission class, this one keeps a trolepermissions collection,
        /// started empty so links can be added without a null check; PermissionName is limited to
        /// 50 characters here rather than 100.
        /// </summary>
        public tpermission()
        {
            trolepermissions = new HashSet<trolepermission>();
        }

        [Key]
        public int PermissionId { get; set; }

        [Required]
        [StringLength(50)]
        public string PermissionName { get; set; }

        [StringLength(500)]
        public string Remark { get; set; }

        public virtual ICollection<trolepermission> trolepermissions { get; set; }
    }

    [Table("tqcisenable")]
    public class tqcisenable
    {
        public int id { get; set; }

        /// <summary>
        /// isenable is required and at most five characters; nothing here restricts which values it
        /// takes.
        /// </summary>
        [Required]
        [StringLength(5)]
        public string isenable { get; set; }
    }

    [Table("treturnstocklog")]
    public class treturnstocklog
    {
        public long id { get; set; }

        [Required]
        [StringLength(45)]
        public string pallet { get; set; }

        public int storagelocationid { get; set; }

        [StringLength(45)]
        public string container { get; set; }

        [Required]
        [StringLength(45)]
        public string createuser { get; set; }

        public DateTime createtime { get; set; }

        [StringLength(45)]
        public string remark { get; set; }

        public long stockinlogid { get; set; }
    }

    public class trole
    {
        /// <summary>
        /// The constructor starts both collections empty; RoleName is limited to 50 characters
        /// here, while the wh-schema trole allows 100.
        /// </summary>
        public trole()
        {
            trolepermissions = new HashSet<trolepermission>();
            tuserroles = new HashSet<tuserrole>();
        }

        [Key]
        public int RoleId { get; set; }

        [Required]
        [StringLength(50)]
        public string RoleName { get; set; }

        public virtual ICollection<trolepermission> trolepermissions { get; set; }

        public virtual ICollection<tuserrole> tuserroles { get; set; }
    }

    public class trolepermission
    {
        /// <summary>
        /// Join row between trole and tpermission; RoleId and PermissionId are plain ints beside
        /// the navigation properties, so the two must agree when both are set.
        /// </summary>
        [Key]
        public long RolePermissionId { get; set; }

        public int RoleId { get; set; }

        public int PermissionId { get; set; }

        public virtual tpermission tpermission { get; set; }

        public virtual trole trole { get; set; }
    }

    [Table("tstock")]
    public class tstock
    {
        public int id { get; set; }

        [Required]
        [StringLength(45)]
        public string name { get; set; }

        [StringLength(45)]
        public string area { get; set; }

        [StringLength(45)]
        public string type { get; set; }

        [StringLength(20)]
        public string person { get; set; }

        [StringLength(50)]
        public string phone { get; set; }

        [StringLength(100)]
        public string address { get; set; }

        [StringLength(45)]
        public string remark { get; set; }
    }

    [Table("tstockactiontype")]
    public class tstockactiontype
    {
        /// <summary>
        /// DatabaseGeneratedOption.None means the database does not generate id, so each new row
        /// must be inserted with its id already set by the caller.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id { get; set; }

        [StringLength(20)]
        public string typedesc { get; set; }

        [StringLength(10)]
        public string actiontype { get; set; }
    }

    [Table("tstockinlog")]
    public class tstockinlog
    {
        public long id { get; set; }

        [Required]
        [StringLength(45)]
        public string palletno { get; set; }

        public int storagelocationid { get; set; }

        /// <summary>
        /// storagelocationconditionid is a long like tlocationcondition.id and storagelocationid an
        /// int like tstoragelocation.id; both are non-nullable here but nullable in tstockoutlog.
        /// </summary>
        public long storagelocationconditionid { get; set; }

        [Required]
        [StringLength(45)]
        public string createuser { get; set; }

        public DateTime createtime { get; set; }

        /// <summary>
        /// status is a nullable int, so an unset status is null rather than 0.
        /// </summary>
        public int? status { get; set; }

        [StringLength(45)]
        public string updateuser { get; set; }

        public DateTime? updatetime { get; set; }

        [StringLength(45)]
        public string remark { get; set; }
    }

    [Table("tstockoutlog")]
    public class tstockoutlog
    {
        public long id { get; set; }

        [Required]
        [StringLength(45)]
        public string palletno { get; set; }

        public int? storagelocationid { get; set; }

        public long? storagelocationconditionid { get; set; }

        [Required]
        [StringLength(45)]
        public string createuser { get; set; }

        public DateTime createtime { get; set; }

        public int? stockouttype { get; set; }

        [StringLength(45)]
        public string updateuser { get; set; }

        public DateTime? updatetime { get; set; }

        /// <summary>
        /// stockinlogid is nullable here, so a stock-out row need not point to a stock-in entry,
        /// unlike the move and return logs, where it is a non-nullable long.
        /// </summary>
        public long? stockinlogid { get; set; }
    }

    [Table("tstoragelocation")]
    public class tstoragelocation
    {
        public int id { get; set; }

        [Required]
        [StringLength(45)]
        public string locationname { get; set; }

        /// <summary>
        /// stockid is an int like tstock.id, with no navigation property between them.
        /// </summary>
        public int stockid { get; set; }

        public int? slarea { get; set; }

        [StringLength(45)]
        public string changeuserid { get; set; }
    }

    public class tuser
    {
        /// <summary>
        /// Starts tuserroles empty so roles can be attached without a null check.
        /// </summary>
        public tuser()
        {
            tuserroles = new HashSet<tuserrole>();
        }

        [Key]
        public int UserId { get; set; }

        [Required]
        [StringLength(100)]
        public string Username { get; set; }

        [Required]
        [StringLength(100)]
        public string DisplayName { get; set; }

        [StringLength(100)]
        public string workshop { get; set; }

        [Required]
        [StringLength(86)]
        public string Password { get; set; }

        [StringLength(10)]
        public string PasswordSalt { get; set; }

        public DateTime? LastDirectoryUpdate { get; set; }

        [StringLength(100)]
        public string UserImage { get; set; }

        public DateTime? Createtime { get; set; }

        public int? CreateUserId { get; set; }

        public DateTime? UpdateDate { get; set; }

        public int? UpdateUserId { get; set; }

        /// <summary>
        /// IsActive is a nullable short, so an absent value is null rather than 0.
        /// </summary>
        public short? IsActive { get; set; }

        public virtual ICollection<tuserrole> tuserroles { get; set; }
    }

    public class tuserrole
    {
        /// <summary>
        /// Join row between tuser and trole with a long key of its own; UserId and RoleId sit
        /// beside the navigation properties and must match them when both are set.
        /// </summary>
        [Key]
        public long UserRoleId { get; set; }

        public int UserId { get; set; }

        public int RoleId { get; set; }

        public virtual trole trole { get; set; }

        public virtual tuser tuser { get; set; }
    }

}
