using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    [Table("account_menu", "mes_group")]
    public class Menu : RecordBase
    {
        public static implicit operator bool(Menu record) => record != null;
    }

}
