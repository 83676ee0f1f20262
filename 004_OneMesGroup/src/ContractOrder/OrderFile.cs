using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.ContractOrder
{

    [Table("biz_sale_file", "mes_group")]
    public class OrderFile : RecordBase
    {
        public static implicit operator bool(OrderFile record) => record != null;
    }

}
