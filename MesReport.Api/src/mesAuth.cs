/*
 * An [Obsolete] Dao subclass built from Dao.MesAuth() that exposes one set of df_user rows.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
using Warehouse.Models.mesAuth;
using Apewer;
using One.MesReport;

namespace Warehouse
{
    [Obsolete]
    class mesAuth : Dao
    {
        public mesAuth() : base(Dao.MesAuth())
        {
        }

        /// <summary>
        /// Named customers, yet the set holds df_user entities.
        /// </summary>
        public virtual DbSet<df_user> customers { get; set; }
    }
}
