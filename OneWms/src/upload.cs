/*
 * Name and path pair describing one upload.
 */
using Newtonsoft.Json;
using System;
using One;

namespace One.Wms
{
    [Serializable]
    public class upload
    {
        public string name { get; set; }
        public string path { get; set; }
    }
}
