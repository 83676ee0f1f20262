// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer.Reflector
{

    /// <summary>Only using directives name this namespace; declaring a type in it is enough for them to compile. No members.</summary>
    [Obsolete]
    public class Class
    {
    }

}
