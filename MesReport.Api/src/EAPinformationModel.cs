/*
 * An [Obsolete] Dao subclass whose only constructor passes Dao.EapInformation() to the base, with
 * no entity sets of its own.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
using Warehouse.Models;
using Apewer;
using One.MesReport;

namespace Warehouse
{
    [Obsolete]
    class EAPinformationModel : Dao
    {
        public EAPinformationModel() : base(Dao.EapInformation())
        {
        }
    }
}
