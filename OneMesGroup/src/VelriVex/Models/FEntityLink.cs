/*
 * Carries an entry's link fields (rule id, source bill id, source id and source table name) as
 * strings, with no table mapping.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.VelriVex.Models
{

    public class FEntityLink
    {
        public string FEntity_Link_FRuleId { get; set; }

        public string FEntity_Link_FSBillId { get; set; }

        public string FEntity_Link_FSId { get; set; }

        public string FEntity_Link_FSTableName { get; set; }
    }

}
