/*
 * Asks the update server whether a newer version of the program exists. The server's address is
 * a setting (otaserverurl; otatestserverurl when the .otatest marker file is present,
 * otalocalserverurl when the .otatestlocal one is). A GET on it answers with JSON:
 *   {"version": "1.2.0.0", "url": "<download address>", "sign": "<base64 signature>",
 *    "file": "<name of the .zip that holds the .msi>"}
 * IsOTAAvailable records the outcome in OTAResult: eNetworkError when the server can't be
 * reached, eServerReject on HTTP 4xx, eServerError on other HTTP errors or a bad answer,
 * eUptodate when the server's version is not newer than this assembly's, eOK when it is; only
 * then OTAVer, OTADownloadURL, OTASign and OTADownloadFileName hold the answer.
 */
using garvafen.Properties;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Reflection;
using System.Text;

namespace garvafen.Model
{
    public static class OTAManager
    {
        public enum OtaResult
        {
            eNotChecked,
            eOK,
            eUptodate,
            eNetworkError,
            eServerReject,
            eServerError
        }

        private class OtaAnswer
        {
            [JsonProperty("version")]
            public string Version { get; set; }

            [JsonProperty("url")]
            public string Url { get; set; }

            [JsonProperty("sign")]
            public string Sign { get; set; }

            [JsonProperty("file")]
            public string File { get; set; }
        }

        private static readonly object s_gate = new object();

        /// <summary>
        /// The outcome of the latest check; eNotChecked until the first one ends.
        /// </summary>
        public static OtaResult OTAResult { get; private set; } = OtaResult.eNotChecked;

        public static bool IsOTAUpdate => OTAResult == OtaResult.eOK;

        public static string OTAVer { get; private set; } = string.Empty;
        public static string OTADownloadURL { get; private set; } = string.Empty;
        public static string OTASign { get; private set; } = string.Empty;
        public static string OTADownloadFileName { get; private set; } = string.Empty;

        public static bool IsOTAAvailable()
        {
            lock (s_gate)
            {
                OTAVer = string.Empty;
                OTADownloadURL = string.Empty;
                OTASign = string.Empty;
                OTADownloadFileName = string.Empty;

                OTAResult = Check();
                return OTAResult == OtaResult.eOK;
            }
        }

        private static string GetServerUrl()
        {
            if (AppTraceSources.IsOtaTestLocalFileExist())
            {
                return Settings.Default.otalocalserverurl;
            }
            if (AppTraceSources.IsOtaTestFileExist())
            {
                return Settings.Default.otatestserverurl;
            }
            return Settings.Default.otaserverurl;
        }

        private static OtaResult Check()
        {
            string text;
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    text = client.DownloadString(GetServerUrl());
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                int status = (int)response.StatusCode;
                return (status >= 400 && status < 500) ? OtaResult.eServerReject : OtaResult.eServerError;
            }
            catch (WebException)
            {
                return OtaResult.eNetworkError;
            }
            catch (UriFormatException)
            {
                return OtaResult.eNetworkError;
            }

            OtaAnswer answer;
            try
            {
                answer = JsonConvert.DeserializeObject<OtaAnswer>(text);
            }
            catch (JsonException)
            {
                return OtaResult.eServerError;
            }

            if (answer == null
                || !Version.TryParse(answer.Version, out Version serverVersion)
                || !Uri.TryCreate(answer.Url, UriKind.Absolute, out Uri _)
                || string.IsNullOrEmpty(answer.Sign)
                || string.IsNullOrEmpty(answer.File))
            {
                return OtaResult.eServerError;
            }

            try
            {
                Convert.FromBase64String(answer.Sign);
            }
            catch (FormatException)
            {
                return OtaResult.eServerError;
            }

            Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            if (serverVersion <= currentVersion)
            {
                return OtaResult.eUptodate;
            }

            OTAVer = answer.Version;
            OTADownloadURL = answer.Url;
            OTASign = answer.Sign;
            OTADownloadFileName = answer.File;
            return OtaResult.eOK;
        }
    }
}
