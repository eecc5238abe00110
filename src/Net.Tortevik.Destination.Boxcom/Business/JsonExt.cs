/*
 * Extension helpers that read optional JSON properties without throwing when the property is
 * absent. Every Box info class here depends on them to turn missing values into defaults or null.
 */
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    public static class JsonExt
    {
        /// <summary>
        /// Returns defValue only when the property is absent; a present property is converted with
        /// Value&lt;T&gt;.
        /// </summary>
        public static T GetPropertyValue<T>(this JObject data, string propertyName, T defValue)
        {
            var token = data.GetValue(propertyName);
            return token == null ? defValue : token.Value<T>();
        }

        public static DateTime? GetDateTimeValue(this JObject data, string propertyName)
        {
            var token = data.GetValue(propertyName);
            // A date the reader has already parsed is written back in the round-trip format with its
            // offset, and read with the invariant culture; an unparsable value gives null rather
            // than an exception.
            var stringValue = token == null ? string.Empty : ((JValue)token).ToString("o", CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(stringValue))
            {
                return null;
            }
            DateTime dateTime;
            return DateTime.TryParse(stringValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime) ? dateTime : (DateTime?)null;
        }

        /// <summary>
        /// The value is read as text and then parsed, so both 42 and "42" give 42. Text that is
        /// empty, not numeric, or outside the int range, such as 3000000000, gives null.
        /// </summary>
        public static int? GetIntValue(this JObject data, string propertyName)
        {
            var token = data.GetValue(propertyName);
            var stringValue = token == null ? string.Empty : token.Value<string>();
            if (string.IsNullOrEmpty(stringValue))
            {
                return null;
            }
            int value;
            return int.TryParse(stringValue, out value) ? value : (int?)null;
        }

        /// <summary>
        /// Works the same way as GetIntValue but with the long range, so 3000000000 parses here.
        /// </summary>
        public static long? GetLongValue(this JObject data, string propertyName)
        {
            var token = data.GetValue(propertyName);
            var stringValue = token == null ? string.Empty : token.Value<string>();
            if (string.IsNullOrEmpty(stringValue))
            {
                return null;
            }
            long value;
            return long.TryParse(stringValue, out value) ? value : (long?)null;
        }
    }
}
