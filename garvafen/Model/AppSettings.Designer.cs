using System.Collections.Generic;

namespace garvafen.Model {
    using BeamOp;
    
    
    internal class AppSettings : global::System.Configuration.ApplicationSettingsBase
    {
        private static AppSettings _instance;
        private static List<string> _connectedlist = new List<string>();
        private static ManagedContentID _remoteviewcontentid;
        public static AppSettings Instance
        {
            get
            {
                lock (s_gate)
                {
                    if (_instance == null)
                    {
                        _instance = new AppSettings();
                    }
                }
                return _instance;
            }
        }
        
        public List<string> ConnectList
        {
            get
            {
                if(_connectedlist == null)
                {
                    _connectedlist = new System.Collections.Generic.List<string>();
                }
                return _connectedlist;
            }
            set
            {
                _connectedlist = value;
            }
        }
        
        public ManagedContentID RemoteViewContentID {
            get {
                return _remoteviewcontentid;
            }
            set {
                lock (s_gate)
                {
                    _remoteviewcontentid = value;
                }

            }
        }

        private static readonly object s_gate = new object();
    }
}
