/*
 * Carries one component's serial number, profile, QR code and final grade, with Grade reducing the
 * grade text to a two-level code.
 */
using System;
using System.Linq;
using One.MesGroup.Server;

namespace One.MesGroup.Menu
{
    /// <summary>
    /// 组件信息
    /// </summary>
    public class SerialSInfo
    {
        public string serial_nbr { get; set; }

        public string _profile{ get; set; }

        public string qr_code { get; set; }

        public string final_grade { get; set; }

        /// <summary>
        /// Grade 是 final_grade
        /// </summary>
        public string Grade
        {
            get {
                // Any grade containing an uppercase B, such as "B1", maps to "2" and everything
                // else to "1"; a null final_grade throws here.
                if (this.final_grade.Contains("B"))
                {
                    return "2";
                }
                else
                {
                    return "1";
                }
            }
        }
    }
}
