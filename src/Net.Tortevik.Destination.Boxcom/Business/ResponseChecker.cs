/*
 * Turns a RestSharp response into an exception or a success flag. The checks run in a fixed order:
 * transport failure, then an empty body, then a body that is not JSON, then a Box error object.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Net.Tortevik.Destination.Boxcom.Resources;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    internal static class ResponseChecker
    {
        /// <summary>
        /// An empty body always counts as an error, even on success, which is why delete calls
        /// check for 204 before calling this. JSON that is not an error object returns false with a
        /// null exception.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal static bool HasError(IRestResponse response, out Exception exception)
        {
            // Если ошибка RestSharp:
            if (response.ErrorException != null)
            {
                exception = response.ErrorException;
                return true;
            }

            // Контент пустой? - тогда читаем заголовки (должна быть ошибка сервера):
            if (string.IsNullOrEmpty(response.Content))
            {
                var parameter =
                    response.Headers.FirstOrDefault(
                        x => (x.Value is string) && (x.Value as string).Contains("error_description"));
                if (parameter != null)
                {
                    var errorDescriptionHeader = parameter.Value as string;
                    if (errorDescriptionHeader != null)
                    {
                        // The header is split on commas and then on '='. For a=1,
                        // error_description=expired, the second piece gives kvp[1] "expired". A
                        // description that itself contains '=' gives more than two parts and falls
                        // through to the status code message.
                        var parameterString = errorDescriptionHeader
                            .Split(',')
                            .FirstOrDefault(x => x.Contains("error_description"));
                        if (parameterString != null)
                        {
                            var kvp = parameterString.Split('=');
                            if (kvp.Length == 2)
                            {
                                exception = new BoxException(
                                    string.Format(LocalStrings.BoxErrorMessage1, kvp[1]));
                                return true;
                            }
                        }
                    }
                }
                exception = new BoxException(string.Format(LocalStrings.BoxErrorMessage1, response.StatusCode));
                return true;
            }

            // Ошибка сервера:
            JObject root;
            try
            {
                root = JObject.Parse(response.Content);
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                // A body that is not JSON, such as a gateway's HTML page, is an error too.
                exception = new BoxException(string.Format(LocalStrings.BoxErrorMessage1, response.StatusCode));
                return true;
            }
            if (root.GetPropertyValue("type", string.Empty) == "error")
            {
                // A missing or non-numeric status becomes 0, and missing text fields become empty
                // strings, so the message format always receives four values.
                var status = root.GetIntValue("status") ?? default(int);
                var code = root.GetPropertyValue("code", string.Empty);
                var helpUrl = root.GetPropertyValue("help_url", string.Empty);
                var message = root.GetPropertyValue("message", string.Empty);
                exception = new BoxException(
                                    string.Format(LocalStrings.BoxErrorMessage4, status, code, message, helpUrl),
                                    status, code, helpUrl);
                return true;
            }

            exception = null;
            return false;
        }
    }
}
