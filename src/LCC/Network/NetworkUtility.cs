/*
 * Builds GET and POST requests with the Best HTTP library and reports each outcome to a callback
 * as an ApiResult. GET parameters are appended to the URL as a query string. POST parameters are
 * serialized into a JSON object and sent as the upload body with a JSON content type. Both kinds
 * of request get 30-second connect and total timeouts. Both map a missing response to code 500, a
 * 200, 201 or 204 to the parsed body, and any other status to a result that carries only that
 * status. The caller still has to send the returned request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using UnityEngine;

namespace DordaTra.LCC.Network
{
    public static class NetworkUtility
    {
        /// <summary>
        /// Sets the JSON content type that matches the body written by the public POST builder,
        /// whatever parameters are passed.
        /// </summary>
        private static void Header(HTTPRequest request, Dictionary<string, string> paramDic)
        {
            request.SetHeader("Content-Type", "application/json; charset=utf-8");
        }

        private static HTTPRequest CreateGetHTTPRequest<T>(string url, Action<ApiResult<T>> onRequestFinished)
        {
            return HTTPRequest.CreateGet(url, (HTTPRequest req, HTTPResponse resp) =>
            {
                // resp is null when no response arrived, such as after a failed or timed-out
                // request. That case is reported as code 500, not as an actual HTTP status.
                if (resp == null)
                {
                    ApiResult<T> data = new ApiResult<T>()
                    {
                        code = 500
                    };
                    onRequestFinished?.Invoke(data);
                    return;
                }
                Debugger.Log("<color=#54A3EC>http error code:" + resp.StatusCode + "   " + url + "</color>");
                // Only these three statuses read the body. The result code then comes from the
                // body's own code field, so a 200 can still carry a non-success logical code.
                switch (resp.StatusCode)
                {
                    case 200:
                    case 201:
                    case 204:
                        // A 204 or empty body deserializes to null: the callback then gets the
                        // status as the code, with no data.
                        ApiResult<T> apiResult = JsonConvert.DeserializeObject<ApiResult<T>>(resp.DataAsText) ?? new ApiResult<T>() { code = resp.StatusCode };
                        Debugger.Log(string.Format("<color=green>logic error code:{0},url:{1}</color>", apiResult?.code, url));
                        if (onRequestFinished != null)
                        {
                            onRequestFinished(apiResult);
                        }
                        break;
                    // The body of any other status is not read. For example, a 404 gives code 404
                    // with default data.
                    default:
                        ApiResult<T> errorData = new ApiResult<T>()
                        {
                            code = resp.StatusCode
                        };
                        onRequestFinished?.Invoke(errorData);
                        break;
                }
            });
        }

        private static HTTPRequest CreatePostHTTPRequest<T>(string url, Action<ApiResult<T>> onRequestFinished)
        {
            // Maps results the same way as the GET handler. Only the HTTP method differs.
            return HTTPRequest.CreatePost(url, (HTTPRequest req, HTTPResponse resp) =>
            {
                if (resp == null)
                {
                    ApiResult<T> data = new ApiResult<T>()
                    {
                        code = 500
                    };
                    onRequestFinished?.Invoke(data);
                    return;
                }
                Debugger.Log("<color=#54A3EC>http error code:" + resp.StatusCode + "   " + url + "</color>");
                switch (resp.StatusCode)
                {
                    case 200:
                    case 201:
                    case 204:
                        ApiResult<T> apiResult = JsonConvert.DeserializeObject<ApiResult<T>>(resp.DataAsText) ?? new ApiResult<T>() { code = resp.StatusCode };
                        Debugger.Log(string.Format("<color=green>logic error code:{0},url:{1}</color>", apiResult?.code, url));
                        if (onRequestFinished != null)
                        {
                            onRequestFinished(apiResult);
                        }
                        break;
                    default:
                        ApiResult<T> errorData = new ApiResult<T>()
                        {
                            code = resp.StatusCode
                        };
                        onRequestFinished?.Invoke(errorData);
                        break;
                }
            });
        }

        /// <summary>
        /// With null or empty parameters, api is used unchanged.
        /// </summary>
        public static HTTPRequest CreateGetHTTPRequest<T>(Action<ApiResult<T>> onRequestFinished,
            string api, Dictionary<string, string> paramDic = null)
        {
            // Values are URL encoded, so '&', '=' or spaces in them stay part of the value.
            // Example: {a:1,b:"x y"} gives "?a=1&b=x%20y".
            if (paramDic != null && paramDic.Count > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("?");
                foreach (KeyValuePair<string, string> pair in paramDic)
                {
                    // Keys are appended without escaping. Only the values are encoded.
                    stringBuilder.Append(pair.Key + "=" + Uri.EscapeDataString(pair.Value ?? string.Empty));
                    stringBuilder.Append("&");
                }
                // Drops the trailing '&' that the loop leaves behind.
                stringBuilder.Remove(stringBuilder.Length - 1, 1);
                Debugger.Log(api + "----param:" + stringBuilder.ToString());
                api += stringBuilder.ToString();
            }
            var httpRequest = CreateGetHTTPRequest(api, onRequestFinished);
            // The same 30 seconds applies to both the connection and the whole request.
            TimeSpan timeSpan = TimeSpan.FromSeconds(30);
            httpRequest.TimeoutSettings.ConnectTimeout = timeSpan;
            httpRequest.TimeoutSettings.Timeout = timeSpan;
            Debugger.Log(api ?? "");
            return httpRequest;
        }

        /// <summary>
        /// paramDic becomes a flat JSON object of string values. For example, a:"1" is sent as
        /// {"a":"1"}.
        /// </summary>
        public static HTTPRequest CreatePostHTTPRequest<T>(Action<ApiResult<T>> onRequestFinished,
            string api, Dictionary<string, string> paramDic = null)
        {
            var httpRequest = CreatePostHTTPRequest<T>(api, onRequestFinished);
            Header(httpRequest, paramDic);
            TimeSpan timeSpan = TimeSpan.FromSeconds(30);
            httpRequest.TimeoutSettings.ConnectTimeout = timeSpan;
            httpRequest.TimeoutSettings.Timeout = timeSpan;
            Debugger.Log(api ?? "");

            // Null parameters set no body, so the POST is sent empty but still with the JSON
            // content type. An empty dictionary is sent as {}.
            if (paramDic != null)
            {
                string paramJson = JsonConvert.SerializeObject(paramDic);
                Debugger.Log(api + "----json:" + paramJson);
                httpRequest.UploadSettings.UploadStream = new HttpJSonData(paramJson);
            }
            return httpRequest;
        }
    }
}
