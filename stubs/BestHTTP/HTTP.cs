// Stand-in for the missing part of the BestHTTP client library: requests with form fields, their
// states and responses, handing on to HttpClient, and its JSON decoder, handing on to System.Text.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;

namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Post
    }

    public enum HTTPRequestStates
    {
        Initial,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public sealed class HTTPRequest
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly Uri uri;
        private readonly HTTPMethods method;
        private readonly OnRequestFinishedDelegate callback;
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);

        public HTTPRequestStates State { get; private set; }

        public Exception Exception { get; private set; }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            this.uri = uri;
            method = methodType;
            this.callback = callback;
        }

        /// <summary>
        /// A form field, sent url-encoded in the body.
        /// </summary>
        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        /// <summary>
        /// The callback runs where Send was called: between frames, on the thread that runs them.
        /// A refused connection ends in Error, a request over its Timeout in TimedOut.
        /// </summary>
        public async void Send()
        {
            HTTPResponse response = null;
            try
            {
                using var timeout = new CancellationTokenSource(Timeout);
                var message = new HttpRequestMessage(method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, uri);
                if (fields.Count > 0)
                {
                    message.Content = new FormUrlEncodedContent(fields);
                }
                using HttpResponseMessage reply = await client.SendAsync(message, timeout.Token);
                response = new HTTPResponse((int)reply.StatusCode, reply.ReasonPhrase, await reply.Content.ReadAsStringAsync(timeout.Token));
                State = HTTPRequestStates.Finished;
            }
            catch (OperationCanceledException)
            {
                State = HTTPRequestStates.TimedOut;
            }
            catch (Exception e)
            {
                State = HTTPRequestStates.Error;
                Exception = e;
            }
            callback(this, response);
        }
    }

    public sealed class HTTPResponse
    {
        public int StatusCode { get; }

        public string Message { get; }

        public string DataAsText { get; }

        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;

        internal HTTPResponse(int statusCode, string message, string dataAsText)
        {
            StatusCode = statusCode;
            Message = message;
            DataAsText = dataAsText;
        }
    }
}

namespace BestHTTP.JSON
{
    public static class Json
    {
        /// <summary>
        /// Objects as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;, numbers as double,
        /// and bool, string and null as they are.
        /// </summary>
        public static object Decode(string json)
        {
            using JsonDocument document = JsonDocument.Parse(json);
            return Decode(document.RootElement);
        }

        private static object Decode(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    return element.EnumerateObject().ToDictionary(member => member.Name, member => Decode(member.Value));
                case JsonValueKind.Array:
                    return element.EnumerateArray().Select(Decode).ToList();
                case JsonValueKind.Number:
                    return element.GetDouble();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
                default:
                    return null;
            }
        }
    }
}

namespace BestHTTP.Authentication
{
    public enum AuthenticationTypes
    {
        Unknown
    }
}
