/*
 * STAND-IN for the Bluegrams.Application package, which can't be had here: only what the
 * program calls. The base of the portable settings provider holds the folder its settings file
 * lives in (by default the folder of the executable).
 */
using System;
using System.Collections.Specialized;
using System.Configuration;

namespace Bluegrams.Application
{
    public abstract class PortableSettingsProviderBase : SettingsProvider
    {
        public static string SettingsDirectory { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        public override string ApplicationName { get; set; } = AppDomain.CurrentDomain.FriendlyName;

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(string.IsNullOrEmpty(name) ? GetType().Name : name, config);
        }
    }
}
