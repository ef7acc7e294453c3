namespace LanvaVo.Services
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Serializes as {"endpoint": ..., "params": [...]}.
    /// </summary>
    public class JsonRequestHeader
    {
        [JsonProperty("endpoint")]
        public string Endpoint;

        [JsonProperty("params")]
        public List<string> Params;
    }

    /// <summary>
    /// Status of a device reply; anything but Success fails the request.
    /// </summary>
    public enum JsonResponseStatus
    {
        Success = 0,
        Error = 1
    }
}
