using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    public class RoleList
    {
        public string key { get; set; }

        public string roleId { get; set; }

        public string rolelist { get; set; }
    }

}
