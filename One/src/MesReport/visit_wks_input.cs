/*
 * Holds a workstation visit, made of the operator, the time, the workstation and the process code.
 * A second class holds a user's name, nickname and shift description.
 */
using System;

namespace One.MesReport
{
    public class WksInfoDto
    {
        /// <summary>
        /// The @ prefix lets the C# keyword operator be used as a property name.
        /// </summary>
        public string @operator { get; set; }

        public DateTime visitTime { get; set; }

        public string visitwks { get; set; }

        public string process_code { get; set; }
    }

    public class UserInfo {
        public string username { get; set; }
        public string nickname { get; set; }
        public string shiftdesc { get; set; }
    }
}
