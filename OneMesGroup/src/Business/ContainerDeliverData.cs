/*
 * A plain class without table attributes that holds delivery details as strings: plate, container,
 * createdLucid, creator key, driver name and phone, and sender name.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Business
{

    public class ContainerDeliverData
    {
        public string auto_plate { get; set; }

        public string container { get; set; }

        public string createdLucid { get; set; }

        public string creator_key { get; set; }

        public string driver_name { get; set; }

        public string driver_phone { get; set; }

        public string sender_name { get; set; }
    }

}
