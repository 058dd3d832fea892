using System.Linq;
using Vortal.CommonLibrary.Collections;

namespace Vortal.CommonLibrary.MvcLib.Expressions
{
    /// <summary>A value that views read when they render, computed then from what it wraps.</summary>
    public interface IValueWrapper<T>
    {
        T Value { get; }
    }

    public class StringValueWrapper : IValueWrapper<string>
    {
        public StringValueWrapper(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
    }

    /// <summary>A boolean, read as text ("True" or "False").</summary>
    public class BooleanValueWrapper : IValueWrapper<string>
    {
        public BooleanValueWrapper(bool value)
        {
            Value = value;
        }

        public bool Value { get; set; }

        string IValueWrapper<string>.Value => Value.ToString();
    }

    /// <summary>A format filled with the values of other wrappers.</summary>
    public class StringFormatValueWrapper : IValueWrapper<string>
    {
        public IValueWrapper<string> FormatString { get; set; }

        public CustomList<IValueWrapper<string>> Values { get; set; }

        public string Value => string.Format(FormatString.Value, Values.Select(value => (object)value.Value).ToArray());
    }

    /// <summary>The values of other wrappers, one after the other.</summary>
    public class StringBuilderValueWrapper : IValueWrapper<string>
    {
        public CustomList<IValueWrapper<string>> Values { get; set; }

        public string Value => string.Concat(Values.Select(value => value.Value));
    }
}
