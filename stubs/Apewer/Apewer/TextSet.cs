// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace Apewer
{

    /// <summary>A dictionary of text by text; a missing key reads as null. As dynamic, a member set stores its text.</summary>
    public class TextSet : DynamicObject
    {

        readonly Dictionary<string, string> _origin;

        public TextSet() : this(false) { }

        public TextSet(bool ignoreCase)
        {
            _origin = new Dictionary<string, string>(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        }

        public TextSet(IDictionary<string, string> items, bool ignoreCase = false) : this(ignoreCase)
        {
            if (items != null) foreach (var item in items) if (item.Key != null) _origin[item.Key] = item.Value;
        }

        public string this[string key]
        {
            get { return key != null && _origin.TryGetValue(key, out var value) ? value : null; }
            set { if (key != null) _origin[key] = value; }
        }

        public Dictionary<string, string> Origin() => _origin;

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            this[binder.Name] = value?.ToString();
            return true;
        }

    }

}
