using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    [Table("_account_message", "mes_group")]
    public class Message : RecordBase
    {
        public static implicit operator bool(Message record) => record != null;
    }

}
