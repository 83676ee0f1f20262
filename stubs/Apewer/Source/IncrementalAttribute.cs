// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

using System;

namespace Apewer.Source
{

    /// <summary>The column counts up by itself (auto increment).</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class IncrementalAttribute : Attribute { }

}
