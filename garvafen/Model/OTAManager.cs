/*
 * Asks the update server whether a newer version of the program exists. The server's address is
 * a setting (otaserverurl; otatestserverurl when the .otatest marker file is present,
 * otalocalserverurl when the .otatestlocal one is). A GET on it answers with JSON:
 *   {"version": "1.2.0.0", "url": "<download address>", "sign": "<base64 signature>",
 *    "file": "<name of the .zip that holds the .msi>"}
 * IsOTAAvailable records the outcome in OTAResult: eNetworkError when the server can't be
 * reached, eServerReject on HTTP 4xx, eServerError on other HTTP errors or an unreadable answer,
 * eUptodate when the server's version is not newer than this assembly's, eOK when it is; only
 * then OTAVer, OTADownloadURL, OTASign and OTADownloadFileName hold the answer. Until the first
 * check ends OTAResult is eNotChecked, so SettingViewModel neither offers a download nor shows a
 * result before the first answer.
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
            public string Version { get; set; }
            public string Url { get; set; }
            public string Sign { get; set; }
            public string File { get; set; }
        }

        public static OtaResult OTAResult { get; private set; } = OtaResult.eNotChecked;

        public static bool IsOTAUpdate => OTAResult == OtaResult.eOK;

        public static string OTAVer { get; private set; } = string.Empty;
        public static string OTADownloadURL { get; private set; } = string.Empty;
        public static string OTASign { get; private set; } = string.Empty;
        public static string OTADownloadFileName { get; private set; } = string.Empty;

        public static bool IsOTAAvailable()
        {
            OTAResult = Check();
            return IsOTAUpdate;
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
            OtaAnswer answer;
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    answer = JsonConvert.DeserializeObject<OtaAnswer>(client.DownloadString(GetServerUrl()));
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                return ((int)response.StatusCode < 500) ? OtaResult.eServerReject : OtaResult.eServerError;
            }
            catch (WebException)
            {
                return OtaResult.eNetworkError;
            }
            catch (JsonException)
            {
                return OtaResult.eServerError;
            }

            if (answer == null || !Version.TryParse(answer.Version, out Version serverVersion))
            {
                return OtaResult.eServerError;
            }
            if (serverVersion <= Assembly.GetExecutingAssembly().GetName().Version)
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
