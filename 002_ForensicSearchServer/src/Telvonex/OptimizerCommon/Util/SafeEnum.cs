using System;

namespace Telvonex.OptimizerCommon.Util
{
    /// <summary>
    /// Wraps an enum value so that flag values combine with | and a default instance holds zero.
    /// </summary>
    internal struct SafeEnum<T> where T : struct, Enum
    {
        public SafeEnum(T value)
        {
            Value = value;
        }

        public T Value { get; }

        public static implicit operator T(SafeEnum<T> safeEnum) => safeEnum.Value;

        public static implicit operator SafeEnum<T>(T value) => new SafeEnum<T>(value);

        public static SafeEnum<T> operator |(SafeEnum<T> a, SafeEnum<T> b)
        {
            return new SafeEnum<T>((T)Enum.ToObject(typeof(T), Convert.ToInt64(a.Value) | Convert.ToInt64(b.Value)));
        }

        public override string ToString() => Value.ToString();
    }
}
