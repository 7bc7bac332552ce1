/*
 * Json.NET mapping for a ConnectedList array of DeviceInfo; with no initializer, the list stays
 * null when the key is missing.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace garvafen.Model
{
    public class Connected
    {
        /// <summary>
        /// Connected class.
        /// 
        /// ConnectedList: the list of DeviceInfo Class.
        /// </summary>
        /// 
        [JsonProperty(propertyName: "ConnectedList")]
        public List<DeviceInfo> ConnectedList { get; set; }
    }
}
