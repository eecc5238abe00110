// Stands in for Google.Apis.Util's StringValueAttribute and GetStringValue: the text an enum value
// (such as a scope) stands for.
using System;
using System.Linq;

namespace Google.Apis.Util
{
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public static class Utilities
    {
        public static string GetStringValue(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field.GetCustomAttributes(typeof(StringValueAttribute), false).Cast<StringValueAttribute>().FirstOrDefault();
            if (attribute == null)
            {
                throw new ArgumentException(string.Format("{0} has no StringValue", value), "value");
            }
            return attribute.Text;
        }
    }
}
