/*
 * A serializable code-and-name pair with a public parameterless constructor.
 */
using System;

namespace One.MesGroup.Velvetor.Models
{
    [Serializable]
    public class Option
    {
        public Option()
        {
        }

        public string Code { get; set; }
        public string Name { get; set; }
    }
}
