// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Collections.Generic;

namespace Apewer
{

    /// <summary>A dictionary of objects by text; a missing key reads as null.</summary>
    public class ObjectSet : ObjectSet<object>
    {

        public ObjectSet() : base(false, false) { }

        public ObjectSet(bool ignoreCase, bool always = false) : base(ignoreCase, always) { }

    }

}
