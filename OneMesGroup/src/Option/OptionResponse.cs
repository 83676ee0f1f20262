/*
 * Holds one option row for listing. CreateTime and ActiveFlag are long, while OptionSource's
 * Enabled is int.
 */
using System;

namespace One.MesGroup.Option
{

    /// <summary>选项列表的一行。</summary>
    public class OptionResponse
    {
        public string Code { get; set; }

        public string Desc { get; set; }

        public string GroupCode { get; set; }

        public string GroupDesc { get; set; }

        public long CreateTime { get; set; }

        public string Creator { get; set; }

        public long ActiveFlag { get; set; }
    }

}
