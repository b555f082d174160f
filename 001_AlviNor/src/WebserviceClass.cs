/*
 * Talks to remote devices over HTTP, either by posting small JSON action messages to a proxy or by
 * querying a device directly at its IP or at the access-point address. Every request goes through
 * GetString (a POST to the proxy) or GetQuery (a GET to a URL), and both return null on a
 * non-success status or any exception. Replies pass through cleanResponse to strip leading '?'
 * characters, then statusParam pulls one key=value field out of the pipe-separated reply.
 * statusCheck turns a status string into a yes/no verdict, optionally alerting the user on a page.
 * The constructor sets up the HTTP client and the sender ID that every message uses.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using AlviNor.Services;

namespace AlviNor {
    public class WebserviceClass {
        /// <summary>
        /// Created once in the constructor and reused for every request this instance makes.
        /// </summary>
        HttpClient _client;

        public void ShortAlert(string message) {
            DependencyService.Get<IToast>().ShortAlert(message);
        }
        public bool statusIsError(string status) {
            return status.IndexOf("ERR") > -1;
        }
        public bool statusIsOffline(string status) {
            return status.IndexOf("OFFLINE") > -1;
        }
        /// <summary>
        /// A null status counts as offline. "ERR" is tested before "OFFLINE", so a status
        /// containing both gets the unrecognised-device alert. The result is true only when neither
        /// is found.
        /// </summary>
        public async Task<bool> statusCheck(string status, ContentPage page = null) {
            if (status != null && statusIsError(status)) {
                if (page != null) await page.DisplayAlert("Avviso", "Il dispositivo non è riconosciuto.", "OK");
                return false;
            } else if (status == null || statusIsOffline(status)) {
                if (page != null) await page.DisplayAlert("Avviso", "Il dispositivo risulta offline.", "OK");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both endpoints can be overridden through environment variables, which are read once when
        /// the object is built.
        /// </summary>
        private string _proxyUri = Environment.GetEnvironmentVariable("DEVICE_PROXY_URI") ?? "http://fw.device-proxy.example:8123";
        private string _apAddress = Environment.GetEnvironmentVariable("DEVICE_AP_ADDRESS") ?? "192.168.4.1";
        /// <summary>
        /// Replaced in the constructor by the platform device ID, which becomes the "id" field of
        /// every message.
        /// </summary>
        private string senderId = "TEST";

        public WebserviceClass() {
            _client = new HttpClient();
            senderId = DependencyService.Get<IGetDeviceInfo>().GetDeviceID();
        }

        public async Task<string> GetString(string post) {
            var data = new StringContent(post);
            string ret = null;
            try {
                // The raw string is sent as the body. Exceptions are caught below, so callers only
                // ever see null on failure.
                HttpResponseMessage response = await _client.PostAsync(_proxyUri, data);

                if (response.IsSuccessStatusCode) {
                    ret = await response.Content.ReadAsStringAsync();
                }
            } catch (Exception) {

            }
            return ret;
        }

        public async Task<string> GetQuery(string Url) {
            string ret = null;
            try {
                HttpResponseMessage response = await _client.GetAsync(Url);

                if (response.IsSuccessStatusCode) {
                    ret = await response.Content.ReadAsStringAsync();
                }
            } catch (Exception) {

            }
            return ret;
        }
        public async Task<string> GetStatus(string id) {
            string ret = await SendAction(id, "get-status");
            return cleanResponse(ret);
        }

        public async Task<string> GetStatusToken(string id, string token) {
            string ret = await SendActionToken(id, "get-status", token);
            return cleanResponse(ret);
        }

        public string statusParam(string status, string param) {
            if (status == null) return "";
            if (status.StartsWith("?")) status = status.Substring(1);
            string[] parts = status.Split('|');
            foreach (var p in parts) {
                if (p.Contains("=")) {
                    if (p.Split('=')[0] == param) {
                        return p.Split('=')[1];
                    }
                }
            }
            return "";
        }
        public async Task<string> GetLanIP(string id) {
            // GetLanIP and GetLanRssi each make their own get-lan request rather than sharing one
            // reply.
            string ret = await SendAction(id, "get-lan");
            ret = cleanResponse(ret);
            return statusParam(ret, "lan_ip");
        }
        public async Task<string> GetFirmware(string id) {
            string ret = await SendAction(id, "get-info");
            ret = cleanResponse(ret);
            return statusParam(ret, "fw");
        }
        public async Task<string> GetLanRssi(string id) {
            string ret = await SendAction(id, "get-lan");
            ret = cleanResponse(ret);
            return statusParam(ret, "lan_rssi");
        }

        /// <summary>
        /// A device counts as reachable only if its root page answers successfully and contains the
        /// marker text.
        /// </summary>
        public async Task<bool> PingLocal(string ip) {
            string str = await GetQuery("http://" + ip + "/");
            if (str == null) return false;
            if (str.IndexOf("LANTEFEN") == -1) return false;
            return true;
        }


        public async Task<string> SendReset(string ip) {
            string str = await GetQuery("http://" + ip + "/reset");
            return cleanResponse(str);
        }

        public async Task<string> GetWifis() {
            string str = await GetQuery("http://" + _apAddress + "/get-wifis");
            return cleanResponse(str);

        }
        public async Task<string> SetWifi(string ssid, string password) {
            // Both values are URL-escaped, and a null password is sent as an empty string.
            string str = await GetQuery("http://" + _apAddress + "/setwifi?ssid=" + Uri.EscapeDataString(ssid) + "&pass=" + Uri.EscapeDataString(password ?? ""));
            return cleanResponse(str);

        }

        /// <summary>
        /// Compares ASCII bytes, in which non-ASCII characters encode as '?', so they are stripped
        /// like question marks. Example: "??ok" gives "ok", "?,x" gives "x" because ',' is below
        /// '0', and "?5x" gives "5x". A single character is returned unchanged.
        /// </summary>
        public string cleanResponse(string ret) {
            if (ret == null) return null;
            var bytes = System.Text.ASCIIEncoding.ASCII.GetBytes(ret);
            if (bytes.Length > 1 && bytes[0] == '?' && (bytes[1] < '0' || bytes[1] == '?')) {
                ret = ret.Substring(2);
            } else if (bytes.Length > 1 && bytes[0] == '?') {
                ret = ret.Substring(1);
            }

            return ret;
        }

        public async Task<string> SendAction(string id, string action) {
            // The message carries this client's senderId and addresses the device as a fixed
            // prefix followed by id. The reply comes back unparsed from GetString.
            string postData = "{\"id\":\"" + senderId + "\",\"to\":\"WiLantefen" + id + "\",\"action\":\"" + action + "\"}";
            return await GetString(postData);
        }

        public async Task<string> SendActionToken(string id, string action, string token) {
            string postData = "{\"id\":\"" + senderId + "\",\"to\":\"WiLantefen" + id + "\",\"action\":\"" + action + "\",\"token\":\"" + token + "\"}";
            return await GetString(postData);
        }

        public async Task<string> SendCommand(string id, string command) {
            // Uses the same envelope as SendAction, with the action fixed to send-command and the
            // command text added as its own field.
            string postData = "{\"id\":\"" + senderId + "\",\"to\":\"WiLantefen" + id + "\",\"action\":\"send-command\",\"command\":\"" + command + "\"}";
            return await GetString(postData);
        }
    }
}
