/*
 * Records a per-property display width as an attribute value, and maps a handful of primitive CLR
 * types to preset widths for properties that carry no explicit width.
 */
using System;
using Apewer;

namespace One.MesGroup.Report
{
    /// <summary>
    /// A property can carry at most one width.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class WidthAttribute : Attribute
    {
        /// <summary>
        /// 90
        /// </summary>
        public const int Integer = 90;

        /// <summary>
        /// 110
        /// </summary>
        public const int Float = 110;

        /// <summary>
        /// 180
        /// </summary>
        public const int DateTime = 180;

        /// <summary>
        /// 200
        /// </summary>
        public const int String = 200;

        public int Value { get; set; }

        public WidthAttribute(int value)
        {
            Value = value;
        }


        /// <summary>
        /// Matches exact types only, so typeof(int?) or typeof(decimal) falls through to 0, and a
        /// null contentType throws NullReferenceException.
        /// </summary>
        public static int GetPresetWidth(Type contentType)
        {
            if (contentType.Equals(typeof(int))) return Integer;
            if (contentType.Equals(typeof(long))) return Integer;
            if (contentType.Equals(typeof(float))) return Float;
            if (contentType.Equals(typeof(double))) return Float;
            if (contentType.Equals(typeof(System.DateTime))) return DateTime;
            if (contentType.Equals(typeof(string))) return String;
            // Zero signals that no preset width exists for the type.
            return 0;
        }
    }
}
