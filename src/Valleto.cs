/*
 * Calls the loyalty server over HTTP. Each wrapper builds a typed or anonymous body, passes it to
 * Send with POST and a relative path, and deserializes the returned text into a Response or a
 * subtype. Send serializes with null fields left out, joins the configured server address with the
 * path, adds a JSON content type, an optional bearer token and a store id header, and logs the
 * URL, the body and the reply. A failed HTTP status that carries a body still returns that body,
 * so callers can read the server's code and messages, while other failures give null, which every
 * wrapper returns as a null result.
 */
using Newtonsoft.Json;
using Resto.Front.Api.CalraLix.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Resto.Front.Api.CalraLix
{
    public static class Valleto
    {
        /// <summary>
        /// The order Guid becomes the precheck id in its default string form, and the items go out
        /// as given.
        /// </summary>
        internal static PrecheckResponse Precheck(string session, Guid order, Guid? waiter, string workplace, List<Item> items)
        {
            var res = Send(new PrecheckRequest()
            {
                client = new Client()
                {
                    session_id = session,
                },
                id = order.ToString(),
                cashier = new Entity() { id = waiter.GetValueOrDefault().ToString() },
                items = items,
                workplace = new Entity()
                {
                    id = workplace
                }
            }, "POST", "v1/precheck");
            // An empty reply counts as failure just like a null one, so callers only need to test
            // the result for null.
            if (string.IsNullOrEmpty(res))
                return null;
            return JsonConvert.DeserializeObject<PrecheckResponse>(res);
        }

        /// <summary>
        /// Returns the raw reply text rather than an object, so each wrapper picks its own reply
        /// type.
        /// </summary>
        private static string Send(object request, string method, string path)
        {
            try
            {
                // Ignoring nulls drops unset properties from the body; for example, an Item with
                // null modifiers is sent without a modifiers key.
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };
                var json = JsonConvert.SerializeObject(request, settings);
                // Trimming both sides joins the parts with exactly one slash, whether or not the
                // server setting ends in a slash or the path starts with one.
                var url = $"{Settings.Default.server.TrimEnd('/')}/{path.TrimStart('/')}";
                WebClient client = new WebClient();
                client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                // The Authorization header is added only when an api_key value is configured.
                if (!string.IsNullOrEmpty(Settings.Default.api_key))
                    client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + Settings.Default.api_key);
                // The host restaurant's DepartmentId is read again on every request and sent as
                // the store id.
                client.Headers.Add("BM-StoreId", PluginContext.Operations.GetHostRestaurant().DepartmentId.ToString());
                client.Encoding = Encoding.UTF8;
                PluginContext.Log.Info(url);
                PluginContext.Log.Info(json);
                // UploadString throws WebException on a non-success status, which the handler
                // below turns into a return value.
                string downloadString = client.UploadString(url, method, json);
                PluginContext.Log.Info(downloadString);
                return downloadString;
            }
            catch (WebException ex)
            {
                // Response is null when no HTTP reply arrived at all, for example on a timeout or
                // a connection failure, and then there is no stream to read.
                var stream = ex.Response?.GetResponseStream();
                if(stream != null)
                {
                    string result;
                    // The error body is returned exactly like a success body, so the caller's
                    // deserialized code field is what reveals the failure.
                    using (var reader = new StreamReader(stream)) result = reader.ReadToEnd();
                    PluginContext.Log.Info(result);
                    return result;
                }
                else
                {
                    // Only this path tells the cashier directly, through the front's error message
                    // area under the plugin's name.
                    PluginContext.Operations.AddErrorMessage("Ошибка сервера: " + ex.Message, CalraLix.PluginName);
                    PluginContext.Log.Error(ex.ToString());
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as a serialization error or a missing setting, is only
                // logged, and the caller sees null.
                PluginContext.Log.Error(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// The id is the server-side precheck id that the processor takes from stored order data.
        /// </summary>
        internal static Response BonusPay(string id, string session_id)
        {
            var res = Send(new { 
                id,
                client = new { session_id },
            }, "POST", "v1/bonus-pay");
            if (string.IsNullOrEmpty(res))
                return null;
            return JsonConvert.DeserializeObject<Response>(res);
        }

        internal static Response CancelBonusPay(string id, string session_id)
        {
            var res = Send(new
            {
                id,
                client = new { session_id },
            }, "POST", "v1/cancel-bonus-pay");
            if (string.IsNullOrEmpty(res))
                return null;
            return JsonConvert.DeserializeObject<Response>(res);
        }
        internal static Response SendCode(string session_id)
        {
            var res = Send(new
            {
                client = new { session_id },
            }, "POST", "v1/send-code");
            if (string.IsNullOrEmpty(res))
                return null;
            return JsonConvert.DeserializeObject<Response>(res);
        }
        internal static Response VerifyCode(string session_id, string code)
        {
            var res = Send(new
            {
                client = new { session_id },
                code
            }, "POST", "v1/verify-code");
            if (string.IsNullOrEmpty(res))
                return null;
            return JsonConvert.DeserializeObject<Response>(res);
        }
        /// <summary>
        /// Posts to the refund path together with the positions being returned.
        /// </summary>
        internal static Response Cancel(string id, List<Item> items)
        {
            var res = Send(new
            {
                id,
                items,
            }, "POST", "v1/refund");
            if (string.IsNullOrEmpty(res))
                return null;
            return JsonConvert.DeserializeObject<Response>(res);
        }
        internal static Response Pay(string id, string session_id)
        {
            var res = Send(new
            {
                id,
                client = new { session_id },
            }, "POST", "v1/pay");
            if (string.IsNullOrEmpty(res))
                return null;
            return JsonConvert.DeserializeObject<Response>(res);
        }

        /// <summary>
        /// Sends type and key for the server to resolve into a session.
        /// </summary>
        internal static AuthorizeResponse Authorize(string type, string key)
        {
            var res = Send(new
            {
                type,
                key
            }, "POST", "v1/authorize");
            if (string.IsNullOrEmpty(res))
                return null;
            return JsonConvert.DeserializeObject<AuthorizeResponse>(res);
        }
    }
}
