using System;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorleRa.AI
{
    /// <summary>
    /// A review failure whose message is meant for the user.
    /// </summary>
    public sealed class AIReviewException : Exception
    {
        public AIReviewException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// What the AI Design Review sends about its user, and how the service's HTTP errors read.
    /// </summary>
    public static class AIReviewClient
    {
        /// <summary>The licence id that DMLicense stored when it last recognised a licence; "" when none.</summary>
        public static string GetLicenseKey()
        {
            return Convert.ToString(DMUtil.RegGet("LicenseId"));
        }

        /// <summary>Who asks, in the form the licence code gives its seats: "user, machine".</summary>
        public static string GetUserDescriptor()
        {
            return Environment.UserName + ", " + Environment.MachineName;
        }

        /// <summary>
        /// Turns an unsuccessful answer into the error the user sees. The service's error bodies
        /// are JSON carrying a "message", as its error events do; their text is added when there.
        /// </summary>
        public static AIReviewException MapHttpError(HttpStatusCode statusCode, string body)
        {
            string text;
            switch ((int)statusCode)
            {
                case 400:
                    text = "The AI review service could not read the review request.";
                    break;
                case 401:
                case 403:
                    text = "The AI review service did not accept your DorleRa Electrical license.";
                    break;
                case 404:
                    text = "The AI review service was not found at the configured address.";
                    break;
                case 413:
                    text = "The project is too large for the AI review service.";
                    break;
                case 429:
                    text = "The AI review service is busy or your review limit is reached. Please try again later.";
                    break;
                default:
                    text = (int)statusCode >= 500
                        ? "The AI review service is unavailable right now. Please try again later."
                        : "The AI review service refused the request.";
                    break;
            }
            text += " (HTTP " + (int)statusCode + ")";

            string message = null;
            try
            {
                message = (JToken.Parse(body ?? "") as JObject)?.Value<string>("message");
            }
            catch (JsonException)
            {
                // Not JSON (a proxy's page, for one): the status alone tells what happened.
            }
            return new AIReviewException(string.IsNullOrWhiteSpace(message) ? text : text + "\n\n" + message);
        }
    }
}
