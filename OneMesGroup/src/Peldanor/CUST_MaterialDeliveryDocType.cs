/*
 * Plain data shape for a document type: a long ID with its Code and Name.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Peldanor
{

    public class CUST_MaterialDeliveryDocType
    {
        public string Code { get; set; }

        public long ID { get; set; }

        public string Name { get; set; }
    }

}
