// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Linq;
using System.Reflection;

using Apewer;

// Apewer declares its extension methods in one class named Extensions in the global namespace,
// which callers name as Extensions.X and through `using static Extensions`.


    /// <summary>Extension methods on any object, numbers, exceptions and reflection types.</summary>
    public static partial class Extensions
    {

        public static bool IsNull(this object value) => value == null || value is DBNull;

        public static bool NotNull(this object value) => value != null && !(value is DBNull);

        public static bool IsNotNull(this object value) => value != null && !(value is DBNull);

        /// <summary>True for the default value of the type: null, 0, default(DateTime).</summary>
        public static bool IsDefault<T>(this T value) => System.Collections.Generic.EqualityComparer<T>.Default.Equals(value, default(T));

        public static int Int32(this object value) => NumberUtility.Int32(value);

        public static long Int64(this object value) => NumberUtility.Int64(value);

        public static byte Byte(this object value) => NumberUtility.Byte(value);

        /// <summary>The rows as dynamic objects with one member per key.</summary>
        public static object[] Dynamic(this ObjectSet[] rows)
        {
            if (rows == null) return new object[0];
            return rows.Select(row =>
            {
                System.Collections.Generic.IDictionary<string, object> item = new System.Dynamic.ExpandoObject();
                if (row != null) foreach (var pair in row.Origin()) item[pair.Key] = pair.Value;
                return (object)item;
            }).ToArray();
        }

        /// <summary>The object of type T that the Json holds, default(T) when the Json is null.</summary>
        public static T Object<T>(Json json, bool ignoreCase = true) => json == null ? default(T) : json.Object<T>(ignoreCase);

        public static double Double(this object value) => NumberUtility.Double(value);

        public static decimal Decimal(this object value) => NumberUtility.Decimal(value);

        public static float Float(this object value) => NumberUtility.Float(value);

        /// <summary>True for true, a non-zero number, "true", "yes", "y", "on" or "1".</summary>
        public static bool Boolean(this object value)
        {
            if (value == null || value is DBNull) return false;
            if (value is bool b) return b;
            if (value is string s)
            {
                s = s.Trim().ToLowerInvariant();
                if (s == "true" || s == "yes" || s == "y" || s == "on") return true;
                if (s == "false" || s == "no" || s == "n" || s == "off" || s == "") return false;
            }
            return NumberUtility.Decimal(value) != 0;
        }

        /// <summary>The Json of the value.</summary>
        public static Json Json(this object value) => Apewer.Json.From(value);

        /// <summary>True when the Json is not null and holds an object, an array or a value that is not null.</summary>
        public static bool Available(this Json json) => !ReferenceEquals(json, null) && json.HasValue;

        // Generic, so that a project's own non-generic IsZero/NotZero wins where both are in scope.

        public static bool IsZero<T>(this T value) where T : struct, IComparable<T> => value.CompareTo(default(T)) == 0;

        public static bool NotZero<T>(this T value) where T : struct, IComparable<T> => value.CompareTo(default(T)) != 0;

        public static double Round(this double value, int digits = 0) => Math.Round(value, digits < 0 ? 0 : (digits > 15 ? 15 : digits), MidpointRounding.AwayFromZero);

        public static decimal Round(this decimal value, int digits = 0) => Math.Round(value, digits < 0 ? 0 : (digits > 28 ? 28 : digits), MidpointRounding.AwayFromZero);

        public static T GetAttribute<T>(this MemberInfo member, bool inherit = false) where T : Attribute => RuntimeUtility.GetAttribute<T>(member, inherit);

        public static T GetAttribute<T>(this ParameterInfo parameter, bool inherit = false) where T : Attribute => RuntimeUtility.GetAttribute<T>(parameter, inherit);

        public static Type[] GetTypes(this Assembly assembly, bool onlyExported) => RuntimeUtility.GetTypes(assembly, onlyExported);

        /// <summary>The value of the property on the instance.</summary>
        public static object Get(this PropertyInfo property, object instance) => property?.GetValue(instance, null);

        public static double ToDouble(this decimal value) => (double)value;

        /// <summary>
        /// A new TTarget with each writable property set from the source's readable property of the same name;
        /// with exactly, only properties of the same type are copied, otherwise values are converted where possible.
        /// </summary>
        public static TTarget Clone<TSource, TTarget>(this TSource source, bool exactly = false) where TTarget : new()
        {
            if (source == null) return default(TTarget);
            var target = new TTarget();
            foreach (var to in typeof(TTarget).GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!to.CanWrite || to.GetIndexParameters().Length > 0) continue;
                var from = typeof(TSource).GetProperty(to.Name, BindingFlags.Instance | BindingFlags.Public);
                if (from == null || !from.CanRead || from.GetIndexParameters().Length > 0) continue;
                var value = from.GetValue(source, null);
                if (from.PropertyType != to.PropertyType)
                {
                    if (exactly) continue;
                    try { value = value == null ? null : Convert.ChangeType(value, Nullable.GetUnderlyingType(to.PropertyType) ?? to.PropertyType); }
                    catch { continue; }
                }
                to.SetValue(target, value, null);
            }
            return target;
        }

        /// <summary>The message of the exception and of its inner ones.</summary>
        public static string Message(this Exception exception)
        {
            if (exception == null) return "";
            var message = exception.Message;
            var inner = exception.InnerException;
            while (inner != null)
            {
                if (!string.IsNullOrEmpty(inner.Message) && !message.Contains(inner.Message)) message += " " + inner.Message;
                inner = inner.InnerException;
            }
            return message;
        }

    }
