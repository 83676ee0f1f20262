// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Collections.Generic;

namespace Apewer
{

    /// <summary>A list of name and value pairs (such as HTTP headers); a name may repeat.</summary>
    public class StringPairs : List<KeyValuePair<string, string>>
    {

        public void Add(string name, string value) => Add(new KeyValuePair<string, string>(name, value));

        /// <summary>The first value of the name, or null.</summary>
        public string GetValue(string name)
        {
            foreach (var pair in this) if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase)) return pair.Value;
            return null;
        }

        /// <summary>The first value of the name (ignoring case), or null.</summary>
        public string this[string name] => GetValue(name);

        /// <summary>The first value of the name, or null; without ignoreCase the name must match exactly.</summary>
        public string GetValue(string name, bool ignoreCase)
        {
            foreach (var pair in this) if (string.Equals(pair.Key, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)) return pair.Value;
            return null;
        }

    }

}
