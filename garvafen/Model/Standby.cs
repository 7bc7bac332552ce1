/*
 * Json.NET mapping for a StandbyList array of DeviceInfo; with no initializer, the list stays null
 * when the key is missing.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace garvafen.Model
{
    public class Standby
    {
        /// <summary>
        /// Standby class.
        /// 
        /// StandbyList: the list of DeviceInfo Class.
        /// </summary>
        /// 
        [JsonProperty(propertyName: "StandbyList")]
        public List<DeviceInfo> StandbyList { get; set; }
    }
}
