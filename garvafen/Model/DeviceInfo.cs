using Newtonsoft.Json;

namespace garvafen.Model
{
    #region -- 字典屬性 --
    /// <summary>
    /// 元件資訊類別。
    /// </summary> 
    #endregion
    public class DeviceInfo
    {

        #region -- 字典屬性 --
        /// <summary>
        /// 裝置名稱。
        /// </summary> 
        #endregion
        [JsonProperty(propertyName: "Name")]
        public string NAME { get; set; }

        #region -- 字典屬性 --
        /// <summary>
        /// 取得或變更裝置IP。
        /// </summary> 
        #endregion
        [JsonProperty(propertyName: "IP")]
        public string IP { get; set; }

        #region -- 字典屬性 --
        /// <summary>
        /// 裝置的 Port。
        /// </summary> 
        #endregion

        [JsonProperty(propertyName: "PORT")]
        public ushort PORT { get; set; }

        #region -- 字典屬性 --
        /// <summary>
        /// 裝置的 Mac 地址。
        /// </summary> 
        #endregion

        [JsonProperty(propertyName: "MAC")]
        public string MAC { get; set; }

        #region -- 字典屬性 --
        /// <summary>
        /// 裝置的 UID。
        /// </summary> 
        #endregion

        [JsonProperty(propertyName: "UID")]
        public string UID { get; set; }

        #region -- 字典屬性 --
        /// <summary>
        /// 是否是手動輸入的 IP。
        /// </summary> 
        #endregion

        [JsonProperty(propertyName: "MANUAL")]
        public bool MANUAL { get; set; }

        #region -- 字典屬性 --
        /// <summary>
        /// 是否有加入書籤。
        /// </summary> 
        #endregion

        [JsonProperty(propertyName: "BOOKMARKED")]
        public bool BOOKMARKED { get; set; }
        #region -- 字典屬性 --
        /// <summary>
        /// 是否為靜音模式。
        /// </summary> 
        #endregion

        [JsonProperty(propertyName: "MUTED")]
        public bool MUTED { get; set; }
        #region -- 字典屬性 --
        /// <summary>
        /// 是否為鎖定模式。
        /// </summary> 
        #endregion

        [JsonProperty(propertyName: "LOCKED")]
        public bool LOCKED { get; set; }

        #region -- 字典屬性 --
        /// <summary>
        /// 是否開啟 RemoreView 模式。
        /// </summary> 
        #endregion
        [JsonProperty(propertyName: "REMOTE_VIEW_ENABLED")]
        public bool REMOTE_VIEW_ENABLED { get; set; }

        #region -- 字典屬性 --
        /// <summary>
        /// 元件的狀態。
        /// </summary> 
        #endregion

        [JsonProperty(propertyName: "STATE")]
        public byte STATE { get; set; }

        #region -- 字典屬性 --
        /// <summary>
        /// 該元件推送畫面的 StreamID,用來當作獨一無二的 Window Name 。
        /// </summary> 
        #endregion

        [JsonProperty(propertyName: "STREAM_ID")]
        public uint STREAM_ID { get; set; }

        #region -- 字典屬性 --
        /// <summary>
        /// MultiViw 種類。
        /// </summary> 
        #endregion

        [JsonProperty(propertyName: "STREAM_LAYOUT_POSITION")]
        public int STREAM_LAYOUT_POSITION { get; set; }

        #region -- 字典屬性 --
        /// <summary>
        /// MultiView Window 的 X (左上)。
        /// </summary> 
        #endregion
        [JsonProperty(propertyName: "STREAM_LAYOUT_RECT_X")]
        public int STREAM_LAYOUT_RECT_X { get; set; }

        #region -- 字典屬性 --
        /// <summary>
        /// MultiView Window 的 Y (左上)。
        /// </summary> 
        #endregion

        [JsonProperty(propertyName: "STREAM_LAYOUT_RECT_Y")]
        public int STREAM_LAYOUT_RECT_Y { get; set; }

        #region -- 字典屬性 --
        /// <summary>
        /// MultiView Window 的寬度。
        /// </summary> 
        #endregion

        [JsonProperty(propertyName: "STREAM_LAYOUT_RECT_WIDTH")]
        public int STREAM_LAYOUT_RECT_WIDTH { get; set; }
        #region -- 字典屬性 --
        /// <summary>
        /// MultiView Window 的高度。
        /// </summary> 
        #endregion

        [JsonProperty(propertyName: "STREAM_LAYOUT_RECT_HEIGHT")]
        public int STREAM_LAYOUT_RECT_HEIGHT { get; set; }

        #region -- 字典屬性 --
        /// <summary>
        /// 正在推送的螢幕個數。
        /// </summary> 
        #endregion    

        [JsonProperty(propertyName: "NUM_OF_PROJECTINGS")]
        public int NUM_OF_PROJECTINGS { get; set; }

        #region -- 字典屬性 --
        /// <summary>
        /// Model name。
        /// </summary> 
        #endregion  

        [JsonProperty(propertyName:"MODEL")]
        public string MODEL { get; set; }
    }
}
