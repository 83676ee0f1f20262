/*
 * Pairs a location key with an int count, 0 when unset.
 */
using System;

namespace One.Wms
{
    /// <summary>库位中的组件数。</summary>
    public class LocationNumer
    {
        public string location_key { get; set; }

        public int numb { get; set; }
    }
}
