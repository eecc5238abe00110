/*
 * Turns a RestSharp response into an exception when the response signals failure. It checks, in
 * order, the transport error, an empty body whose headers carry error details, and a JSON body
 * carrying an error object. HasError returns false with a null exception only when none of these
 * match.
 */
using System;
using System.Linq;
using Net.Tortevik.Destination.SkyDrive.Resources;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
    internal static class ResponseChecker
    {
        #region Check

        internal static bool HasError(IRestResponse response, out Exception exception)
        {
            if (response.ErrorException != null)
            {
                exception = response.ErrorException;
                return true;
            }

            // With no body, the status-code message is the fallback whenever no usable description
            // is found in the headers.
            if (string.IsNullOrEmpty(response.Content))
            {
                var httpErrorDescription = response.Headers.FirstOrDefault(x => x.Value is string && (x.Value as string).Contains("error_description"));
                if (httpErrorDescription != null)
                {
                    var httpErrorValue = httpErrorDescription.Value as string;
                    if (httpErrorValue != null)
                    {
                        // Example: the header value Bearer
                        // error="invalid_token",error_description="expired" splits on commas to
                        // error_description="expired", then on '=' into two parts, so the message
                        // gets "expired" with its quotes. A description that itself contains '='
                        // gives more than two parts and falls through to the status code.
                        var httpErrorDescriptionText =
                            httpErrorValue.Split(new[] {','})
                                .FirstOrDefault(x => x.Contains("error_description"));

                        if (httpErrorDescriptionText != null)
                        {
                            var errors = httpErrorDescriptionText.Split(new[] { '=' });
                            if (errors.Length == 2)
                            {
                                exception = new SkyDriveException(string.Format(LocalStrings.SkyDriveErrorMessage1, errors[1]));
                                return true;
                            }
                        }
                    }
                }

                exception = new SkyDriveException(string.Format(LocalStrings.SkyDriveErrorMessage1, response.StatusCode));
                return true;
            }

            // A non-empty body is always parsed as JSON, so text that is not JSON makes
            // JObject.Parse throw out of HasError instead of returning.
            var json = JObject.Parse(response.Content);
            var jToken = json.SelectToken("error");
            if (jToken != null)
            {
                var codeToken = jToken.SelectToken("code");
                var messageToken = jToken.SelectToken("message");

                // error.code and error.message must both be present and non-empty; an error object
                // lacking either is treated as no error.
                if (codeToken != null && messageToken != null)
                {
                    var code = codeToken.Value<string>();
                    var message = messageToken.Value<string>();

                    if (!string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(message))
                    {
                        exception = new SkyDriveException(string.Format("{0}: {1}", code, message));
                        return true;
                    }
                }
            }

            exception = null;
            return false;
        }

        #endregion
    }
}
