/*
 * Declares only a null-testing bool conversion; the class holds no data members.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Peldanor
{

    /// <summary>ERP 订单（lq_mo）。</summary>
    public class MO
    {
        public static implicit operator bool(MO record) => record != null;
    }

}
