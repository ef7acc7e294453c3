/*
 * Wraps an IProtocol in a JSON request and response exchange. A request made of a header and a
 * body is serialized and sent as UTF-8, and the reply is read back and deserialized into a
 * response whose status is checked. All public calls go through TransmitPrv, which serializes
 * exchanges on the protocol object and spaces them at least 150 ms apart. Overloads returning bool
 * log and swallow any failure. Those returning a value let exceptions reach the caller, including
 * JsonCommunicationException for a non-success status.
 */
namespace LanvaVo.Services
{
    using System.IO;
    using System.Text;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System;

    /// <summary>
    /// Serializes as an object with "request" and "body" members.
    /// </summary>
    public struct JsonRequest<T>
    {
        [JsonProperty("request")]
        public JsonRequestHeader Header;

        [JsonProperty("body")]
        public T Body;

        public JsonRequest(string endpoint, List<string> prms, T body)
        {
            Header = new JsonRequestHeader()
            {
                Endpoint = endpoint,
                Params = prms
            };

            Body = body;
        }
    }

    /// <summary>
    /// Carries the response header so callers can read the status and message the peer returned.
    /// </summary>
    public class JsonCommunicationException : Exception
    {
        public JsonResponseHeader Header { get; }

        public JsonCommunicationException(JsonResponseHeader header, string message = "") : base(message)
        {
            Header = header;
        }
    }

    public class JsonResponseHeader
    {
        [JsonProperty("status")]
        public JsonResponseStatus Status;

        [JsonProperty("message")]
        public string Message;
    }

    public class JsonResponse
    {
        [JsonProperty("response")]
        public JsonResponseHeader Header;
    }

    /// <summary>
    /// Adds the typed payload to the shared header; the non-generic base is used when only the
    /// status matters.
    /// </summary>
    public class JsonResponse<T> : JsonResponse
    {
        [JsonProperty("body")]
        public T Body;
    }

    public class JsonCommunication
    {
        private IProtocol protocol;
        
        /// <summary>
        /// Time the last exchange finished; it starts at MinValue so the first call does not wait.
        /// </summary>
        private DateTime lastTransmit = DateTime.MinValue;
        private readonly TimeSpan transmitMinDelay = TimeSpan.FromMilliseconds(150);

        public JsonCommunication(IProtocol protocol)
        {
            this.protocol = protocol;
        }

        public bool Transmit<B>(string endpoint, B body, List<string> prms = null)
        {
            try
            {
                var resp = TransmitPrv<JsonResponse, B>(endpoint, prms, body);

                if (resp.Header.Status != JsonResponseStatus.Success)
                    throw new JsonCommunicationException(resp.Header);
            }
            catch (Exception e)
            {
                Console.WriteLine($"Failed to transmit endpoint: {endpoint}\n{e.Message}");
                return false;
            }

            return true;
        }

        public bool Transmit<T>(string endpoint, out T result, List<string> prms = null)
        {
            try
            {
                // No body is sent, because the null int? is dropped from the JSON by the
                // serializer settings.
                var resp = TransmitPrv<JsonResponse<T>, int?>(endpoint, prms, null);

                if (resp.Header.Status != JsonResponseStatus.Success)
                    throw new JsonCommunicationException(resp.Header);

                result = resp.Body;

                return true;
            }
            catch
            {
                Console.WriteLine($"Failed to transmit endpoint: {endpoint}");
            }

            result = default;
            return false;
        }

        public bool Transmit<T, B>(string endpoint, B body, out T result, List<string> prms = null)
        {
            try
            {
                var resp = TransmitPrv<JsonResponse<T>, B>(endpoint, prms, body);

                if (resp.Header.Status != JsonResponseStatus.Success)
                    throw new JsonCommunicationException(resp.Header);

                result = resp.Body;

                return true;
            }
            catch
            {
                Console.WriteLine($"Failed to transmit endpoint: {endpoint}");
            }

            result = default;
            return false;
        }

        public bool Transmit(string endpoint, List<string> prms = null)
        {
            // Resolves to the Transmit<B> overload with a null string body, so only the endpoint
            // and parameters are sent and the result is a bool.
            return Transmit<string>(endpoint, null, prms);
        }

        public T Transmit<T>(string endpoint, List<string> prms = null)
        {
            var resp = TransmitPrv<JsonResponse<T>, int?>(endpoint, prms, null);

            if (resp.Header.Status != JsonResponseStatus.Success)
                throw new JsonCommunicationException(resp.Header);

            return resp.Body;
        }

        public T Transmit<T, B>(string endpoint, B body, List<string> prms = null)
        {
            var resp = TransmitPrv<JsonResponse<T>, B>(endpoint, prms, body);

            if (resp.Header.Status != JsonResponseStatus.Success)
                throw new JsonCommunicationException(resp.Header);

            return resp.Body;
        }

        private T TransmitPrv<T, B>(string endpoint, List<string> prms, B body)
        {
            // Prepare request
            JsonRequest<B> req = new JsonRequest<B>(endpoint, prms, body);

            // Serialize
            var ser = new JsonSerializer();
            // Null members, such as an absent body, are left out of the JSON.
            ser.NullValueHandling = NullValueHandling.Ignore;
            var w = new StringWriter();
            ser.Serialize(w, req);

            var json = w.ToString();
            byte[] data = null;

            // Locking the shared protocol keeps each send paired with its own reply when several
            // threads call in.
            lock (protocol)
            {
                var delta = DateTime.Now - lastTransmit;

                // Example: if the last exchange ended 100 ms ago, the thread sleeps for the
                // remaining 50 ms.
                if (delta < transmitMinDelay)
                    System.Threading.Thread.Sleep((int)(transmitMinDelay - delta).TotalMilliseconds);

                protocol.Send(Encoding.UTF8.GetBytes(json));
                data = protocol.Read();
                // Stamped after the reply arrives, so the gap is measured from the end of one
                // exchange to the start of the next.
                lastTransmit = DateTime.Now;
            }

            var rStr = Encoding.UTF8.GetString(data);
            var r = new StringReader(rStr);

            // Deserialization happens outside the lock, so other exchanges are not held up by it.
            return (T) ser.Deserialize(r, typeof(T));
        }

       

    }
}
