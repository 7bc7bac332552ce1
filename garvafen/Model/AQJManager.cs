/*
 * Reads a receiver address from a small JSON file. getAQJIP loads and parses the file, confirms
 * the text is JSON, and takes the first property only if it is named DEVICE. It then finds an
 * object under that property carrying IP and accepts the value only if it is a dotted IPv4 address
 * that IPAddress also parses. It returns the normalised address or an empty string, and records
 * the outcome in the static AQJResult, which all callers share and which reflects only the latest
 * call.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Net;
using System.Linq;

namespace garvafen.Model
{
    class AQJManager
    {
        public enum AqjResult : byte
        {
            eOK = 0,
            eFormatError
        };

        /// <summary>
        /// Starts as eOK, so it reads eOK before any file has been checked.
        /// </summary>
        public static AqjResult AQJResult
        {
            get { return _aqjResult; }
        }
        static AqjResult _aqjResult = AqjResult.eOK;

        /// <summary>
        /// Check AQJ if existed,if matched the format
        /// </summary>
        /// <returns>
        /// True/False
        /// </returns>
        static bool IsValidJson(string strInput)
        {
            // Applies a cheap shape test first: only trimmed text that starts and ends with
            // matching braces or brackets reaches the parser, and any parse failure is reported as
            // false rather than thrown.
            if (string.IsNullOrWhiteSpace(strInput))
            {
                return false;
            }
            else
            {
                strInput = strInput.Trim();
                if ((strInput.StartsWith("{") && strInput.EndsWith("}")) || //For object
                    (strInput.StartsWith("[") && strInput.EndsWith("]"))) //For array
                {
                    try
                    {
                        JToken.Parse(strInput);
                        return true;
                    }
                    catch (JsonReaderException)
                    {
                        //Exception in parsing json
                        return false;
                    }
                    catch (Exception) //some other exception
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Get AQJ Infomation. Parse File and Read IP & Check Format
        /// </summary>
        /// <param name="strPath"> file path</param>
        /// <returns>
        /// Get IP/StatusBar Message
        /// </returns>
        public static string getAQJIP(string strPath)
        {
            string strDeviceIp = string.Empty;
            try
            {
                //Parse JSON
                var rawJson = System.IO.File.ReadAllText(strPath);
                // JObject.Parse throws for malformed text or a top-level array; the catch at the
                // end turns that into an empty result.
                JObject o = JObject.Parse(rawJson);
                // Re-serialising a parsed object always yields text wrapped in braces, so
                // IsValidJson accepts it whenever parsing succeeded.
                string response = o.ToString(Formatting.None);

                {
                    //check file valid
                    bool resAqjCheck = IsValidJson(response);
                    if (resAqjCheck)
                    {
                        // Preset to failure: only the success path below switches it back to eOK,
                        // so every path that falls through, such as a first property not named
                        // DEVICE, ends as eFormatError.
                        _aqjResult = AqjResult.eFormatError;

                        // Only the first property is examined, so {"X":1,"DEVICE":{...}} returns
                        // no address. First throws on an empty object, and the catch handles that.
                        var firstProp = o.Properties().First();
                        if (firstProp.Name == "DEVICE")
                        {
                            // Children<JObject> of the property yields its value when that value
                            // is an object. A non-object value, or one without IP, leaves jResult
                            // null, so the next line's indexer throws into the catch.
                            var jResult = (
                                from JObject child in firstProp.Children<JObject>()
                                where child["IP"] != null
                                select child).FirstOrDefault();

                            string ip = jResult["IP"].ToString();
                            bool ipv4Matched = Regex.IsMatch(ip,
                                                    @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");

                            if (ipv4Matched)
                            {
                                // The parsed IPAddress's ToString gives the canonical dotted form,
                                // and that is the value returned.
                                if (IPAddress.TryParse(ip, out IPAddress outIp))
                                {
                                    strDeviceIp = outIp.ToString();
                                    _aqjResult = AqjResult.eOK;
                                }
                            }
                            else
                            {
                                _aqjResult = AqjResult.eFormatError;
                                strDeviceIp = string.Empty;
                            }
                        }
                    }
                    else
                    {
                        _aqjResult = AqjResult.eFormatError;
                        strDeviceIp = string.Empty;
                    }
                }
            }
            catch (Exception)
            {
                // Covers a missing or unreadable file as well as the parse and lookup failures
                // above.
                _aqjResult = AqjResult.eFormatError;
                strDeviceIp = string.Empty;
            }

            return strDeviceIp;
        }
    }
}
