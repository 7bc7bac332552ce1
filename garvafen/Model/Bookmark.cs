/*
 * Json.NET mapping whose FavoriteList array becomes BookmarkList; the initializer keeps it an
 * empty list when the key is absent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace garvafen.Model
{
    public class Bookmark
    {
        /// <summary>
        /// Bookmark class.
        /// 
        /// BookmarkList: the list of DeviceInfo Class.
        /// </summary>
        /// 
        [JsonProperty(propertyName: "FavoriteList")]
        public List<DeviceInfo> BookmarkList { get; set; } = new List<DeviceInfo>();
    }
}
