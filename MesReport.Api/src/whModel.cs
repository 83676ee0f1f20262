/*
 * Declares whModel, a Dao subclass whose DbSet properties cover warehouse entity types from
 * Warehouse.Models and user, role and permission types from Warehouse.Models.Permission. Its only
 * constructor passes Dao.Wh(), the same call whMSModel makes.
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
    internal class whModel : Dao
    {
        //发运数据库旧表
        public virtual DbSet<Models.tapplicationlog> tapplicationlogs { get; set; }
        public virtual DbSet<Models.tlocationcondition> tlocationconditions { get; set; }
        public virtual DbSet<Models.tstock> tstocks { get; set; }
        public virtual DbSet<Models.tstockinlog> tstockinlogs { get; set; }
        public virtual DbSet<Models.tstoragelocation> tstoragelocations { get; set; }
        public virtual DbSet<Models.tcontainer> tcontainers { get; set; }
        public virtual DbSet<Models.tcontainerpallet> tcontainerpallets { get; set; }

        /// <summary>
        /// These property names match the ones in whMSModel, so code that switches between the two
        /// contexts keeps the same member names but receives different entity types.
        /// </summary>
        public virtual DbSet<Models.Permission.tpermission> tpermissions { get; set; }
        public virtual DbSet<Models.Permission.trolepermission> trolepermissions { get; set; }
        public virtual DbSet<Models.Permission.trole> troles { get; set; }
        public virtual DbSet<Models.Permission.tuserrole> tuserroles { get; set; }
        public virtual DbSet<Models.Permission.tuser> tusers { get; set; }

        public whModel()
            : base(Dao.Wh())
        { }
    }
}
