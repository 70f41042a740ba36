/*
 * Wraps the terminal API's HTTPS endpoints in blocking calls for heartbeats, config, employee
 * notifications, payments and remote logs. The constructor builds the base URL on port 4461 and a
 * Basic auth header once. It also sets process-wide certificate and TLS settings. Each public
 * method builds a relative path, plus query parameters where needed, and hands it to the Get,
 * Post, Patch or Delete helper. Each helper opens a fresh TimeoutWebClient with the stored timeout
 * and auth header. Request bodies go through Serialize, and responses are read either whole or
 * from their "_embedded" member.
 */
using AlohaSatelliteListener.Models;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace AlohaSatelliteListener.Clients.TerminalApi
{
    /// <summary>
    /// Performs synchronous requests to the external Sellemex Terminal API
    /// </summary>
    class TerminalApiClient
    {
        private string Host { get; set; }
        /// <summary>
        /// Computed once in the constructor and sent unchanged on every request.
        /// </summary>
        private string AuthHeader { get; set; }
        private TimeSpan Timeout { get; set; }

        /// <summary>
        /// Runs before any request because it changes ServicePointManager state that every web
        /// client in the process shares, not just this instance.
        /// </summary>
        public TerminalApiClient(string host, string username, string password, TimeSpan timeout)
        {
            // Allow any SSL cert for the terminal API host as we can't control what cert aloha uses

            ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) =>
            {
                // A certificate that passes normal validation is accepted as is.
                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    return true;
                }
                // Otherwise the certificate is accepted only when the sender is an HttpWebRequest
                // whose URI host equals the raw host argument captured here, ignoring case. The
                // formatted Host URL is not used for this check. Any other sender or host is
                // rejected.
                var request = sender as HttpWebRequest;
                return request != null && String.Equals(request.RequestUri.Host, host, StringComparison.OrdinalIgnoreCase);
            };

            // TLS 1.2 is tried first. A runtime that rejects that value throws
            // NotSupportedException, and the fallback then sets TLS 1.1 alone. Both branches
            // replace the protocol set rather than adding to it.
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
            catch (NotSupportedException)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11;
            }

            Host = String.Format("https://{0}:4461", host);
            // Standard Basic credentials: "user:pass" is encoded as ASCII, then Base64.
            // Encoding.ASCII turns any non-ASCII character into '?'.
            AuthHeader = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password));
            Timeout = timeout;
        }

        /// <summary>
        /// Posts {"level","content"} to terminals/logs with this terminal's id as a query
        /// parameter. Every exception is swallowed, so a failed log upload never reaches the
        /// caller.
        /// </summary>
        public void SendLog(string level, string content)
        {
            var reqBody = new Dictionary<string, string>()
            {
                { "level", level },
                { "content", content }
            };

            Dictionary<string, string> requestParams = new Dictionary<string, string>()
            {
                { "terminal_id", Constants.MyTermId.ToString()}
            };

            try
            {
                Post("terminals/logs", reqBody, requestParams);
            }
            catch { }
        }

        public void Heartbeat()
        {
            // Only success matters here: the body is discarded, and a failed request propagates as
            // an exception.
            Get("terminals/heartbeat", null);
        }

        public TerminalApiConfigResponse GetConfig()
        {
            var resStr = Get("terminals/config", null);
            // The config is read from the whole response body, unlike notifications and payments,
            // which sit under "_embedded".
            return Deserialize<TerminalApiConfigResponse>(resStr);
        }

        public TerminalApiMessagesResponse GetMessages(int employeeId)
        {
            // Example: employee 12 gives "terminals/employees/12/notifications".
            string target = String.Format("terminals/employees/{0}/notifications", employeeId.ToString());
            var resJson = Get(target, null); 
                            
            return DeserializeEmbedded<TerminalApiMessagesResponse>(resJson);
        }

        public TerminalApiPaymentsResponse GetPayments(int termId)
        {
            Dictionary<string, string> requestParams = new Dictionary<string, string>()
            {
                { "terminal_id", termId.ToString() }
            };

            // The request URL ends with "?terminal_id=<termId>", and the payload is taken from the
            // response's "_embedded" object.
            var resJson = Get("terminals/payments", requestParams);
            return DeserializeEmbedded<TerminalApiPaymentsResponse>(resJson);
        }

        public void UpdatePayment(string key, Dictionary<string, string> updateData)
        {
            string target = String.Format("terminals/payments/{0}", key);
            // Sends updateData as a JSON object with PATCH to the payment's path; the response
            // body is ignored.
            Patch(target, updateData, null);
        }

        public void LockApprovedPayments()
        {
            Dictionary<string, string> requestParams = new Dictionary<string, string>()
            {
                { "terminal_id", Constants.MyTermId.ToString() }
            };

            // Serializing an empty dictionary yields "{}", so the path and the terminal_id query
            // parameter alone select the action.
            Post("terminals/lockpayments", new Dictionary<string, string>(), requestParams);
        }

        public void DeletePayment(string key)
        {
            string target = String.Format("terminals/payments/{0}", key);
            Delete(target);
        }

        public TerminalApiPaymentResponse CreatePayment(TerminalApiCreatePaymentRequest pmtRequest)
        {
            // Null properties of the request are omitted from the body. The created payment is
            // read from the top level of the response.
            var resStr = Post("terminals/payments", pmtRequest);
            return Deserialize<TerminalApiPaymentResponse>(resStr);
        }
        public void DeleteMessage(int employeeId, string messageId)
        {
            var target = String.Format("terminals/employees/{0}/notifications/{1}", employeeId.ToString(), messageId);
            Delete(target);
        }

        #region Http Request TerminalApi utils

        /// <summary>
        /// Unlike the other helpers, Delete sets only the Authorization header and takes no query
        /// parameters.
        /// </summary>
        internal void Delete(string target)
        {
            using (var web = new TimeoutWebClient(Timeout))
            {
                web.Headers[HttpRequestHeader.Authorization] = AuthHeader;
                string host = String.Format("{0}/{1}", Host, target);

                // Upload data with method syntax to get DELETE, since uploading an empty byte array causes Aloha's web client to do just that
                web.UploadData(host, "DELETE", new byte[0]); 
            }
        }

        /// <summary>
        /// The query pairs are added to the client's QueryString, which WebClient appends to the
        /// URL when the request is sent. The body is the JSON from Serialize.
        /// </summary>
        internal string Patch(string target, object request, Dictionary<string, string> requestParams = null)
        {
            using (var web = new TimeoutWebClient(Timeout))
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                web.Headers[HttpRequestHeader.Accept] = "application/json";
                web.Headers[HttpRequestHeader.Authorization] = AuthHeader;
                var body = Serialize(request);
                if (requestParams != null)
                {
                    foreach (var pair in requestParams)
                    {
                        web.QueryString.Add(pair.Key, pair.Value);
                    }
                }
                string host = String.Format("{0}/{1}", Host, target);
                return web.UploadString(host, "PATCH", body);
            }
        }

        /// <summary>
        /// Same headers and query handling as Patch; UploadString without a method name sends POST.
        /// </summary>
        internal string Post(string target, object request, Dictionary<string, string> requestParams = null)
        {
            using (var web = new TimeoutWebClient(Timeout))
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                web.Headers[HttpRequestHeader.Accept] = "application/json";
                web.Headers[HttpRequestHeader.Authorization] = AuthHeader;
                var body = Serialize(request);
                if (requestParams != null)
                {
                    foreach (var pair in requestParams)
                    {
                        web.QueryString.Add(pair.Key, pair.Value);
                    }
                }
                string host = String.Format("{0}/{1}", Host, target);
                return web.UploadString(host, body);
            }
        }

        /// <summary>
        /// DownloadString sends GET and returns the body as a string; non-success status codes
        /// surface as WebException.
        /// </summary>
        internal string Get(string target, Dictionary<string, string> requestParams = null)
        {
            using (var web = new TimeoutWebClient(Timeout))
            {
                web.Headers[HttpRequestHeader.Accept] = "application/json";
                web.Headers[HttpRequestHeader.Authorization] = AuthHeader;
                string host = String.Format("{0}/{1}", Host, target);
                if (requestParams != null)
                {
                    foreach (var pair in requestParams)
                    {
                        web.QueryString.Add(pair.Key, pair.Value);
                    }
                }
                return web.DownloadString(host);
            }
        }

        internal ResponseT Deserialize<ResponseT>(string responseString) where ResponseT : class
        {
            return JsonConvert.DeserializeObject<ResponseT>(responseString);
        }

        internal ResponseT DeserializeEmbedded<ResponseT>(string responseString) where ResponseT : class
        {
            // Example: {"_embedded":{...}} passes only the inner object's text on to Deserialize.
            // A response without "_embedded" makes the indexer return null, and ToString then
            // throws NullReferenceException.
            var jsonStr = JObject.Parse(responseString)["_embedded"].ToString();
            return Deserialize<ResponseT>(jsonStr);
        }

        internal string Serialize(object body)
        {
            // NullValueHandling.Ignore drops null-valued properties, so the server sees them as
            // absent rather than as null; indentation only affects layout.
            return JsonConvert.SerializeObject(body, Formatting.Indented,
                new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
        }

        #endregion
    }
}
