// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

using System;

namespace Apewer.Source
{

    /// <summary>The column is the primary key of its table.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class PrimaryKeyAttribute : Attribute { }

}
