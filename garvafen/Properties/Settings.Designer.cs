/*
 * The program's user settings (Properties/Settings.settings): the display name, the general options
 * of the settings window, what the command line asks of the next connection, the last monitor
 * scale, the stream quality and the update server addresses. Default is the one shared instance;
 * MainViewModel gives it the portable provider that keeps it in setting.config.
 */
namespace garvafen.Properties
{
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool showFavoriteOnly
        {
            get
            {
                return ((bool)(this["showFavoriteOnly"]));
            }
            set
            {
                this["showFavoriteOnly"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool enableVirtualSpeaker
        {
            get
            {
                return ((bool)(this["enableVirtualSpeaker"]));
            }
            set
            {
                this["enableVirtualSpeaker"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool muteaudio
        {
            get
            {
                return ((bool)(this["muteaudio"]));
            }
            set
            {
                this["muteaudio"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool closetotray
        {
            get
            {
                return ((bool)(this["closetotray"]));
            }
            set
            {
                this["closetotray"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool autoproject
        {
            get
            {
                return ((bool)(this["autoproject"]));
            }
            set
            {
                this["autoproject"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool cmdlineautoproject
        {
            get
            {
                return ((bool)(this["cmdlineautoproject"]));
            }
            set
            {
                this["cmdlineautoproject"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string cmdlineusername
        {
            get
            {
                return ((string)(this["cmdlineusername"]));
            }
            set
            {
                this["cmdlineusername"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string cmdlineuserlogincode
        {
            get
            {
                return ((string)(this["cmdlineuserlogincode"]));
            }
            set
            {
                this["cmdlineuserlogincode"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string cmdlineip
        {
            get
            {
                return ((string)(this["cmdlineip"]));
            }
            set
            {
                this["cmdlineip"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string displayedname
        {
            get
            {
                return ((string)(this["displayedname"]));
            }
            set
            {
                this["displayedname"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int cmdlinelayout
        {
            get
            {
                return ((int)(this["cmdlinelayout"]));
            }
            set
            {
                this["cmdlinelayout"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int videoquality
        {
            get
            {
                return ((int)(this["videoquality"]));
            }
            set
            {
                this["videoquality"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public float monitordpi
        {
            get
            {
                return ((float)(this["monitordpi"]));
            }
            set
            {
                this["monitordpi"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8765/")]
        public string otaserverurl
        {
            get
            {
                return ((string)(this["otaserverurl"]));
            }
            set
            {
                this["otaserverurl"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8766/")]
        public string otatestserverurl
        {
            get
            {
                return ((string)(this["otatestserverurl"]));
            }
            set
            {
                this["otatestserverurl"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8767/")]
        public string otalocalserverurl
        {
            get
            {
                return ((string)(this["otalocalserverurl"]));
            }
            set
            {
                this["otalocalserverurl"] = value;
            }
        }
    }
}
