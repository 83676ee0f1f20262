// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer
{

    /// <summary>Marks a class as an API controller, under the given name (the class name when none is given).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ApiAttribute : Attribute
    {

        public string Name { get; set; }

        public string Caption { get; set; }

        public string Description { get; set; }

        public ApiAttribute(string name = null, string caption = null, string description = null)
        {
            Name = name;
            Caption = caption;
            Description = description;
        }

    }

}
