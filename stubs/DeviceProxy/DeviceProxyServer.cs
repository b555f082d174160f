// Stand-in for the device proxy server and the devices behind it, all on 127.0.0.1: the proxy's JSON actions
// (port P), the access point of the first device in setup mode (P+1) and each device's LAN page (P+2, P+3, ...).
// Usage: DeviceProxy [--port 8123] [--wifis Home,Office] ID=firmware[:key=value...][:setup] ...
// e.g. AB12=sw1418 CD34=ta1018:in0=1 EF56=tm1018 GH78=sw1018:setup
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceProxy
{
    public class Device
    {
        public string Id;
        public string Firmware;
        public bool Setup;
        public int Port;
        public string Token;
        public readonly Dictionary<string, string> State = new Dictionary<string, string>();

        /// <summary>Held while a request or a pulse's fall back reads or changes any device.</summary>
        public static readonly object Gate = new object();

        string Kind => Firmware.Substring(0, 2).ToLower();

        public string Status()
        {
            string[] keys = Kind == "sw" ? new[] { "out0", "out1", "out2", "out3", "timer" }
                : Kind == "ta" ? new[] { "in0", "in1", "in2", "in3", "in4" } : new[] { "a" };
            return "?" + string.Join("|", keys.Select(k => k + "=" + State[k]));
        }

        public void Command(string command)
        {
            if (command.StartsWith("click"))
            {
                var output = "out" + (command == "click" ? "0" : command.Substring(5));
                var timer = int.Parse(State["timer"]);
                State[output] = timer > 0 || State[output] == "0" ? "1" : "0";
                if (timer > 0) Task.Delay(timer).ContinueWith(_ => { lock (Gate) State[output] = "0"; });
            }
            else if (command == "mode-step") State["timer"] = "0";
            else if (command.StartsWith("mode-pulse-")) State["timer"] = command.Substring(11);
            else if (command == "open" || command == "close") State["a"] = command;
        }
    }

    public class DeviceProxyServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly int Port = 8123;
        public readonly List<string> Wifis = new List<string>();
        public readonly List<Device> Devices = new List<Device>();

        public DeviceProxyServer(params string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port") Port = int.Parse(args[++i]);
                else if (args[i] == "--wifis") Wifis.AddRange(args[++i].Split(','));
                else Devices.Add(ParseDevice(args[i]));
            }
            for (int i = 0; i < Devices.Count; i++) Devices[i].Port = Port + 2 + i;
            for (int port = Port; port < Port + 2 + Devices.Count; port++) listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        static Device ParseDevice(string spec)
        {
            var parts = spec.Split('=', 2);
            var options = parts[1].Split(':');
            var device = new Device { Id = parts[0], Firmware = options[0] };
            foreach (var key in new[] { "out0", "out1", "out2", "out3", "timer", "in0", "in1", "in2", "in3", "a" }) device.State[key] = "0";
            device.State["in4"] = "1";
            device.State["a"] = "stop";
            device.State["rssi"] = "-60";
            foreach (var option in options.Skip(1))
            {
                if (option == "setup") device.Setup = true;
                else device.State[option.Split('=')[0]] = option.Split('=')[1];
            }
            return device;
        }

        public Device this[string id] => Devices.First(d => d.Id == id);

        public string ProxyUri => "http://127.0.0.1:" + Port + "/";

        public string AccessPointAddress => "127.0.0.1:" + (Port + 1);

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); } catch (Exception) { return; }
                    string reply;
                    lock (Device.Gate) reply = Handle(context.Request);
                    var bytes = Encoding.UTF8.GetBytes(reply ?? "Not found");
                    context.Response.StatusCode = reply == null ? 404 : 200;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        string Handle(HttpListenerRequest request)
        {
            var port = request.Url.Port;
            if (port == Port && request.HttpMethod == "POST")
            {
                var body = new System.IO.StreamReader(request.InputStream).ReadToEnd();
                var post = JsonSerializer.Deserialize<Dictionary<string, string>>(body);
                var reply = Action(post);
                Console.WriteLine("proxy: " + body + " -> " + reply);
                return reply;
            }
            if (port == Port + 1)
            {
                var accessPoint = Devices.FirstOrDefault(d => d.Setup);
                if (accessPoint == null) return null;
                Console.WriteLine("access point " + accessPoint.Id + ": " + request.Url.PathAndQuery);
                if (request.Url.AbsolutePath == "/get-wifis")
                    return "?" + string.Join("|", Wifis.Append("BrimeRia" + accessPoint.Id).Select(w => "ssid=" + w));
                if (request.Url.AbsolutePath == "/setwifi" && Wifis.Contains(request.QueryString["ssid"]))
                {
                    accessPoint.Setup = false;
                    accessPoint.State["pass"] = request.QueryString["pass"];
                    return "?OK";
                }
                return "?ERR";
            }
            var device = Devices.FirstOrDefault(d => d.Port == port);
            if (device == null || device.Setup || device.State.GetValueOrDefault("lan") == "off") return null;
            Console.WriteLine("device " + device.Id + ": " + request.Url.PathAndQuery);
            if (request.Url.AbsolutePath == "/reset")
            {
                device.Setup = true;
                return "?OK";
            }
            return "<html><body>LANTEFEN " + device.Id + "</body></html>";
        }

        string Action(Dictionary<string, string> post)
        {
            var to = post.GetValueOrDefault("to") ?? "";
            var device = Devices.FirstOrDefault(d => "WiLantefen" + d.Id == to);
            if (device == null) return "?ERR";
            if (device.Setup) return "?OFFLINE";
            switch (post.GetValueOrDefault("action"))
            {
                case "get-status":
                    device.Token = post.GetValueOrDefault("token") ?? device.Token;
                    return device.Status();
                case "get-lan": return "?lan_ip=127.0.0.1:" + device.Port + "|lan_rssi=" + device.State["rssi"];
                case "get-info": return "?fw=" + device.Firmware;
                case "send-command":
                    device.Command(post.GetValueOrDefault("command") ?? "");
                    return "?OK";
                default: return "?ERR";
            }
        }

        public void Dispose() => listener.Close();

        static void Main(string[] args)
        {
            using (var server = new DeviceProxyServer(args))
            {
                server.Start();
                Console.WriteLine("Device proxy on " + server.ProxyUri + ", access point on " + server.AccessPointAddress);
                foreach (var d in server.Devices)
                    Console.WriteLine("  " + d.Id + " " + d.Firmware + (d.Setup ? " (setup mode)" : " LAN 127.0.0.1:" + d.Port));
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
