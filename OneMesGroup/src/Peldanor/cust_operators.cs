/*
 * Plain data shape pairing an operator ID with a Name, both strings.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Peldanor
{

    public class cust_operators
    {
        public string ID { get; set; }

        public string Name { get; set; }
    }

}
