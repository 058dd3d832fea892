/*
 * Validation rules that convert a value to T and compare it with a bound fixed at construction.
 * The base class rejects missing values and values that cannot be converted, and leaves the
 * comparison to each subclass's Holds. Each message is formatted once, with the bound in the
 * invariant culture.
 */
using System;
using System.Globalization;

namespace Vortal.CommonLibrary.Common.Shared.ValidatorRules
{
    /// <summary>The value, as a <typeparamref name="T"/>, compares to the bound as the rule says; a missing value compares to nothing.</summary>
    public abstract class ComparisonRule<T> : ValidatorRule where T : IComparable<T>
    {
        protected ComparisonRule(T bound, string errorMessage) : base(errorMessage)
        {
            Bound = bound;
        }

        protected T Bound { get; }

        /// <summary>
        /// Examples with GreaterThanRule&lt;int&gt;(5): "7" converts to 7 and passes, "abc" throws
        /// FormatException and fails, and null or "  " fails without conversion.
        /// </summary>
        public override bool IsValid(object value)
        {
            try
            {
                // The conversion uses the invariant culture, so "1.5" reads as one and a half
                // whatever the thread's culture. A value that will not fit in T, such as 1e20 for
                // int, throws OverflowException and is caught.
                return !IsMissing(value) && Holds((T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return false; // not a value of the type: invalid, with the rule's message
            }
        }

        protected abstract bool Holds(T value);

        /// <summary>
        /// With the invariant culture, a bound of 1.5 shows as "1.5" in the message under every
        /// culture.
        /// </summary>
        protected static string Format(string message, params object[] bounds)
        {
            return string.Format(CultureInfo.InvariantCulture, message, bounds);
        }
    }

    /// <summary>Between the minimum and the maximum, both included.</summary>
    public class RangeRule<T> : ComparisonRule<T> where T : IComparable<T>
    {
        private readonly T maximum;

        /// <summary>
        /// The minimum is kept as Bound and the maximum in its own field. If the minimum exceeds
        /// the maximum, no value can pass.
        /// </summary>
        public RangeRule(T minimum, T maximum) : base(minimum, Format("Value must be between {0} and {1}.", minimum, maximum))
        {
            this.maximum = maximum;
        }

        /// <summary>
        /// Both ends count: RangeRule&lt;int&gt;(1, 10) accepts 1 and 10 and rejects 0 and 11.
        /// </summary>
        protected override bool Holds(T value) => value.CompareTo(Bound) >= 0 && value.CompareTo(maximum) <= 0;
    }

    public class GreaterThanRule<T> : ComparisonRule<T> where T : IComparable<T>
    {
        public GreaterThanRule(T bound) : base(bound, Format("Value must be greater than {0}.", bound))
        {
        }

        protected override bool Holds(T value) => value.CompareTo(Bound) > 0;
    }

    public class GreaterOrEqualRule<T> : ComparisonRule<T> where T : IComparable<T>
    {
        public GreaterOrEqualRule(T bound) : base(bound, Format("Value must be greater than or equal to {0}.", bound))
        {
        }

        protected override bool Holds(T value) => value.CompareTo(Bound) >= 0;
    }

    public class LowerThanRule<T> : ComparisonRule<T> where T : IComparable<T>
    {
        public LowerThanRule(T bound) : base(bound, Format("Value must be lower than {0}.", bound))
        {
        }

        protected override bool Holds(T value) => value.CompareTo(Bound) < 0;
    }

    public class LowerOrEqualRule<T> : ComparisonRule<T> where T : IComparable<T>
    {
        public LowerOrEqualRule(T bound) : base(bound, Format("Value must be lower than or equal to {0}.", bound))
        {
        }

        protected override bool Holds(T value) => value.CompareTo(Bound) <= 0;
    }

    public class EqualRule<T> : ComparisonRule<T> where T : IComparable<T>
    {
        public EqualRule(T bound) : base(bound, Format("Value must be equal to {0}.", bound))
        {
        }

        /// <summary>
        /// Equality here is CompareTo's, so for text it follows string's culture-sensitive
        /// comparison rather than ordinal equality.
        /// </summary>
        protected override bool Holds(T value) => value.CompareTo(Bound) == 0;
    }
}
