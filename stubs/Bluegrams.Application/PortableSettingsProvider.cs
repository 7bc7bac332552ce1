/*
 * STAND-IN for the Bluegrams.Application package, which can't be had here: only what the
 * program calls. ApplyProvider makes this provider the one of every property of the given
 * settings classes and reloads them from the file SettingsFileName in SettingsDirectory. The
 * file is XML, one element per value, keyed by settings class and setting name:
 *   <settings><setting class="garvafen.Properties.Settings" name="muteaudio">False</setting></settings>
 * Values are kept as their invariant text (the settings are of simple types). Save writes the
 * class's values into it and keeps the entries of other classes. A file that is missing or
 * can't be read as this XML counts as empty, so every setting takes its default.
 */
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Bluegrams.Application
{
    public class PortableSettingsProvider : PortableSettingsProviderBase
    {
        public static string SettingsFileName { get; set; } = "portable.config";

        private static readonly object s_gate = new object();

        private static string SettingsFilePath => Path.Combine(SettingsDirectory, SettingsFileName);

        public static void ApplyProvider(params ApplicationSettingsBase[] settingsList)
        {
            PortableSettingsProvider provider = new PortableSettingsProvider();
            provider.Initialize(null, null);
            foreach (ApplicationSettingsBase settings in settingsList)
            {
                if (settings.Providers[provider.Name] == null)
                {
                    settings.Providers.Add(provider);
                }
                foreach (SettingsProperty property in settings.Properties)
                {
                    property.Provider = provider;
                }
                settings.Reload();
            }
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            string className = (string)context["GroupName"];
            XElement root = LoadRoot();
            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                SettingsPropertyValue value = new SettingsPropertyValue(property);
                XElement stored = FindSetting(root, className, property.Name);
                if (stored != null)
                {
                    value.SerializedValue = stored.Value;
                }
                value.IsDirty = false;
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            string className = (string)context["GroupName"];
            lock (s_gate)
            {
                XElement root = LoadRoot();
                foreach (SettingsPropertyValue value in collection)
                {
                    object current = value.PropertyValue;
                    string text = current == null ? string.Empty : TypeDescriptor.GetConverter(value.Property.PropertyType).ConvertToInvariantString(current);
                    XElement stored = FindSetting(root, className, value.Name);
                    if (stored == null)
                    {
                        root.Add(new XElement("setting", new XAttribute("class", className), new XAttribute("name", value.Name), text));
                    }
                    else
                    {
                        stored.Value = text;
                    }
                    value.IsDirty = false;
                }
                Directory.CreateDirectory(SettingsDirectory);
                root.Save(SettingsFilePath);
            }
        }

        private static XElement LoadRoot()
        {
            lock (s_gate)
            {
                try
                {
                    XElement root = XElement.Load(SettingsFilePath);
                    if (root.Name == "settings")
                    {
                        return root;
                    }
                }
                catch (IOException)
                {
                }
                catch (XmlException)
                {
                }
                return new XElement("settings");
            }
        }

        private static XElement FindSetting(XElement root, string className, string name)
        {
            return root.Elements("setting").FirstOrDefault(e => (string)e.Attribute("class") == className && (string)e.Attribute("name") == name);
        }
    }
}
