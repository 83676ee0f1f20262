using Apewer;
using System;
using System.Reflection;

namespace One.Wms
{
    /// <summary>Text of the WMS status values, for the messages that name a status.</summary>
    public static class WmsEnumExtensions
    {
        /// <summary>The caption of the value, or its number where it has none.</summary>
        public static string Desc(this Enum value)
        {
            if (value == null) return null;
            // Several names may share one value; the one that carries the caption gives the text.
            foreach (var field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (!Equals(field.GetValue(null), value)) continue;
                var caption = field.GetCustomAttribute<CaptionAttribute>(false);
                if (caption != null && !string.IsNullOrEmpty(caption.Title)) return caption.Title;
            }
            return Convert.ToInt64(value).ToString();
        }
    }
}
