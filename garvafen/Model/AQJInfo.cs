/*
 * Json.NET mapping for a document shaped like {"DEVICE": {"IP": "..."}}, with the outer type
 * holding the DEVICE object.
 */
using Newtonsoft.Json;

namespace garvafen.Model
{
    /// <summary>
    /// Class representation of AQJ's device information
    /// </summary>
    public class AQJInfo
    {
        /// <summary>Initializes a new instance of the AQJInfo class</summary>
        public AQJInfo() { }

        /// <summary>Device Information</summary>
        [JsonProperty(propertyName: "DEVICE")]
        public DEVICE device { get; set; }

    }

    /// <summary>
    /// Inner object; Json.NET's default deserialization matches IP by name without regard to case.
    /// </summary>
    public class DEVICE
    {
        public string IP { get; set; }
        public DEVICE() { }
    }
}
