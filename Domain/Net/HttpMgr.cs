using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TELNERIO.Domain.Event;

namespace TELNERIO.Domain.Net
{
    /// <summary>
    /// HTTP 请求管理：每个请求ID 绑定一个响应数据类型，响应通过 EventMgr 以该ID 分发
    /// </summary>
    public static class HttpMgr
    {
        private static readonly HttpClient m_client = new HttpClient();
        private static readonly ConcurrentDictionary<string, Type> m_dataTypes = new ConcurrentDictionary<string, Type>();

        public static void BindDataType(string id, Type dataType)
        {
            m_dataTypes[id] = dataType;
        }

        /// <summary>
        /// GET url?query
        /// </summary>
        public static void SendGetNormal(string id, string url, string query)
        {
            Send(id, () => new HttpRequestMessage(HttpMethod.Get, $"{url}?{query}"));
        }

        /// <summary>
        /// POST of the query text as a form body
        /// </summary>
        public static void SendPostNormal(string id, string url, string query)
        {
            Send(id, () => new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(query, Encoding.UTF8, "application/x-www-form-urlencoded") });
        }

        /// <summary>
        /// POST of the pairs as a form
        /// </summary>
        public static void SendPost(string id, string url, Dictionary<string, string> data)
        {
            Send(id, () => new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(data) });
        }

        /// <summary>
        /// Returns at once; on a worker thread the JSON reply becomes the bound type and is
        /// dispatched under the id. A failed request still dispatches that type, with code not 0
        /// and message saying why.
        /// </summary>
        private static void Send(string id, Func<HttpRequestMessage> request)
        {
            Type dataType = m_dataTypes[id];
            Task.Run(async () =>
            {
                object data;
                try
                {
                    using (HttpResponseMessage response = await m_client.SendAsync(request()))
                    {
                        response.EnsureSuccessStatusCode();
                        JObject reply = JObject.Parse(await response.Content.ReadAsStringAsync());
                        reply["statusCode"] = (int)response.StatusCode;
                        data = reply.ToObject(dataType);
                    }
                }
                catch (Exception e)
                {
                    int statusCode = (int)((e as HttpRequestException)?.StatusCode ?? 0);
                    data = new JObject { ["code"] = statusCode == 0 ? -1 : statusCode, ["message"] = e.Message, ["statusCode"] = statusCode }.ToObject(dataType);
                }
                EventMgr.Dispatch(id, data);
            });
        }
    }
}
