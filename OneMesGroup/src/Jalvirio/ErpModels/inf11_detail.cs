/*
 * One serial-numbered record of a detail line: its line id, serial number, quantity, six measured
 * double values and a color version string.
 */
using System;

namespace One.MesGroup.Jalvirio.ErpModels
{
    [Serializable]
    public sealed class inf11_detail
    {
        public int SNlineid { get; set; }
        public string SN { get; set; }
        public int SNqty { get; set; }
        public double FF { get; set; }
        public double Isc { get; set; }
        public double Voc { get; set; }
        public double Im { get; set; }
        public double Vm { get; set; }
        public double Pm { get; set; }
        public string Colorversion { get; set; }
    }
}
