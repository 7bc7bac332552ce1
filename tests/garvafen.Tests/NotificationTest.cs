using garvafen.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace garvafen.Tests
{
    /// <summary>Records MyBeamOpClient's notifications while a test runs.</summary>
    public abstract class NotificationTest : IDisposable
    {
        protected readonly MyBeamOpClient client = MyBeamOpClient.Instance;
        protected readonly List<BeamOpProperty> seen = new List<BeamOpProperty>();

        protected NotificationTest()
        {
            client.PropertyChanged += Record;
        }

        public void Dispose()
        {
            client.PropertyChanged -= Record;
        }

        private void Record(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MyBeamOpClient.NotifyBeamOpPropertyChange))
            {
                lock (seen) seen.Add(client.NotifyBeamOpPropertyChange);
            }
        }
    }
}
