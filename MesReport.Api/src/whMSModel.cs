/*
 * Declares whMSModel, a Dao subclass with one DbSet property per Models.whMS entity type:
 * containers and their pallets, location conditions, stock and storage locations, users, roles and
 * permissions, and several stock log types. Its parameterless constructor is its only constructor
 * and passes the result of Dao.Wh() to Dao.
 */
using Dapper;
using NLog;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq.Expressions;
using Warehouse.Models;
using Warehouse.Models.Permission;
using One.MesReport;

namespace Warehouse
{
    [Obsolete]
    internal class whMSModel : Dao
    {
        public virtual DbSet<Models.whMS.tcontainer> tcontainers { get; set; }
        public virtual DbSet<Models.whMS.tcontainerpallet> tcontainerpallets { get; set; }
        public virtual DbSet<Models.whMS.tlocationcondition> tlocationconditions { get; set; }
        public virtual DbSet<Models.whMS.tpermission> tpermissions { get; set; }
        public virtual DbSet<Models.whMS.trolepermission> trolepermissions { get; set; }
        public virtual DbSet<Models.whMS.trole> troles { get; set; }
        public virtual DbSet<Models.whMS.tstock> tstocks { get; set; }
        public virtual DbSet<Models.whMS.tstockinlog> tstockinlogs { get; set; }
        public virtual DbSet<Models.whMS.tstoragelocation> tstoragelocations { get; set; }
        public virtual DbSet<Models.whMS.tuserrole> tuserroles { get; set; }
        public virtual DbSet<Models.whMS.tuser> tusers { get; set; }

        /// <summary>
        /// The six sets from here down have no counterpart in whModel, which otherwise shares
        /// property names such as tstocks and tusers with this class but binds them to
        /// Warehouse.Models and Models.Permission types instead.
        /// </summary>
        public virtual DbSet<Models.whMS.tdelcontainerlog> tdelcontainerlogs { get; set; }
        public virtual DbSet<Models.whMS.tmovestocklog> tmovestocklogs { get; set; }
        public virtual DbSet<Models.whMS.treturnstocklog> treturnstocklogs { get; set; }
        public virtual DbSet<Models.whMS.tstockactiontype> tstockactiontypes { get; set; }
        public virtual DbSet<Models.whMS.tstockoutlog> tstockoutlogs { get; set; }
        public virtual DbSet<Models.whMS.tqcisenable> tqcisenables { get; set; }
        public whMSModel()
            : base(Dao.Wh())
        { }
    }
}
