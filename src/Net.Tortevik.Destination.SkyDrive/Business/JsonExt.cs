/*
 * Extension methods that read named properties from a JObject. When a property is absent they
 * return a caller-supplied default or null. The int, long and date readers take the value as text
 * and parse it, so text that will not parse also gives null.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
    public static class JsonExt
    {
        /// <summary>
        /// Only a missing property falls back to defValue; a property that is present is converted
        /// by Value&lt;T&gt; and is never replaced by the default.
        /// </summary>
        public static T GetPropertyValue<T>(this JObject data, string propertyName, T defValue)
        {
            var token = data.GetValue(propertyName);
            return token == null ? defValue : token.Value<T>();
        }

        /// <summary>
        /// Parsed with DateTime.TryParse under the current culture; absent, empty or unparsable
        /// text gives null.
        /// </summary>
        public static DateTime? GetDateTimeValue(this JObject data, string propertyName)
        {
            DateTime value;
            var token = data.GetValue(propertyName);
            var tokenValue = token == null ? string.Empty : token.Value<string>();

            if (string.IsNullOrEmpty(tokenValue))
                return null;

            return DateTime.TryParse(tokenValue, out value) ? value : (DateTime?) null;
        }

        /// <summary>
        /// Reading the value as a string accepts both a JSON number and a quoted one: expires_in of
        /// 3600 or "3600" both give 3600, while "abc" gives null.
        /// </summary>
        public static int? GetIntValue(this JObject data, string propertyName)
        {
            int value;
            var token = data.GetValue(propertyName);
            var tokenValue = token == null ? string.Empty : token.Value<string>();

            if (string.IsNullOrEmpty(tokenValue))
                return null;

            return int.TryParse(tokenValue, out value) ? value : (int?)null;
        }

        public static long? GetLongValue(this JObject data, string propertyName)
        {
            long value;
            var token = data.GetValue(propertyName);
            var tokenValue = token == null ? string.Empty : token.Value<string>();

            if (string.IsNullOrEmpty(tokenValue))
                return null;

            return long.TryParse(tokenValue, out value) ? value : (long?)null;
        }
    }
}
