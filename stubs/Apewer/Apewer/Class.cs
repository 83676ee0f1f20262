// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer
{

    /// <summary>A value wrapped in a class, so that its absence is null. It tests true when present and converts to its value.</summary>
    public class Class<T>
    {

        public T Value { get; set; }

        public Class(T value) { Value = value; }

        public override string ToString() => Value?.ToString();

        /// <summary>True when there is an instance (callers write "if (!time)" for "if (time == null)").</summary>
        public static implicit operator bool(Class<T> instance) => !ReferenceEquals(instance, null);

        /// <summary>The value; default(T) for null.</summary>
        public static implicit operator T(Class<T> instance) => ReferenceEquals(instance, null) ? default(T) : instance.Value;

        // Equality stays that of the reference, so that "x == null" keeps its meaning beside the conversions above.

        public static bool operator ==(Class<T> a, Class<T> b) => ReferenceEquals(a, b);

        public static bool operator !=(Class<T> a, Class<T> b) => !ReferenceEquals(a, b);

        public override bool Equals(object obj) => ReferenceEquals(this, obj);

        public override int GetHashCode() => base.GetHashCode();

    }

}
