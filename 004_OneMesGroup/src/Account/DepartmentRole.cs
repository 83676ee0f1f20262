using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    [Table("departmentrole", "mes_group")]
    public class DepartmentRole : RecordBase
    {
        public static implicit operator bool(DepartmentRole record) => record != null;
    }

}
