using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Business
{

    public class ContractChangeLog
    {
        public int ChangeType { get; set; }

        public string ContractNo { get; set; }

        public string Customer { get; set; }

        public string Mw { get; set; }

        public long Number { get; set; }

        public string Remark { get; set; }

        public string Type { get; set; }

        public string UpdateStamp { get; set; }

        public string Updator { get; set; }

        public string UpdatorId { get; set; }
    }

}
