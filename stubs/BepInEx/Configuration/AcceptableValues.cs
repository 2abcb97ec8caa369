// Stand-in for BepInEx's acceptable-value checks (BepInEx.Configuration): a range clamps a value into
// its bounds, a value not in a list falls back to the entry's default.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public Type ValueType { get; }

        protected AcceptableValueBase(Type valueType)
        {
            ValueType = valueType;
        }

        public abstract object Clamp(object value);
        public abstract bool IsValid(object value);
        public abstract string ToDescriptionString();

        // A value outside a list is replaced by the entry's default; a range clamps instead.
        internal virtual bool FallsBackToDefault => false;
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (maxValue.CompareTo(minValue) < 0)
            {
                throw new ArgumentException("minValue must be lower than maxValue");
            }
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        public override bool IsValid(object value) => MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;

        public override string ToDescriptionString() => "# Acceptable value range: From " + TomlConverter.Serialize(MinValue, typeof(T)) + " to " + TomlConverter.Serialize(MaxValue, typeof(T));
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public virtual T[] AcceptableValues { get; }

        public AcceptableValueList(params T[] acceptableValues) : base(typeof(T))
        {
            if (acceptableValues == null || acceptableValues.Length == 0)
            {
                throw new ArgumentException("At least one acceptable value is needed", nameof(acceptableValues));
            }
            AcceptableValues = acceptableValues;
        }

        /// <summary>
        /// Returns the first acceptable value for anything outside the list, as BepInEx does.
        /// FallsBackToDefault, which BepInEx's classes lack, is what sets lists apart from ranges
        /// in this stub.
        /// </summary>
        public override object Clamp(object value) => IsValid(value) ? value : AcceptableValues[0];

        public override bool IsValid(object value) => value is T typed && AcceptableValues.Any(x => x.Equals(typed));

        internal override bool FallsBackToDefault => true;

        public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", AcceptableValues.Select(x => TomlConverter.Serialize(x, typeof(T))));
    }
}
