// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer
{

    /// <summary>A caption and optional description of a class, property or method.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public class CaptionAttribute : Attribute
    {

        public string Title { get; set; }

        public string Description { get; set; }

        public string Remark { get; set; }

        public CaptionAttribute(string title = null, string description = null, string remark = null)
        {
            Title = title;
            Description = description;
            Remark = remark;
        }

    }

}
