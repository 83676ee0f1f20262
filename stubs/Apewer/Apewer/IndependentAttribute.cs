// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer
{

    /// <summary>Marks a class that stands on its own (it has no record base).</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public class IndependentAttribute : Attribute
    {
    }

}
