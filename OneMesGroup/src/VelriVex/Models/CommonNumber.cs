/*
 * Two one-field number wrappers that differ only in the casing of the property name, FNumber
 * versus FNUMBER.
 */
using System;

namespace One.MesGroup.VelriVex.Models
{
    [Serializable]
    public class CommonNumber
    {
        public string FNumber { get; set; }
    }
    public class CommonNumberUp
    {
        public string FNUMBER { get; set; }
    }
}
