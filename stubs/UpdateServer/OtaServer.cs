/*
 * Stand-in for the update server, which can't be had here. It answers on loopback over plain HTTP
 * from its own folder ("ota" beside the program unless another is given):
 *   GET /        the version information: version.json from the folder, with "url" set to this
 *                server's address of the package named in its "file";
 *   GET /<name>  the file of that name from the folder (the package), 404 when there is none.
 * Run: "mono UpdateServer.exe [port] [folder]" (port 8765 is the program's otaserverurl, 8766
 * otatestserverurl, 8767 otalocalserverurl); Enter stops it.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    public sealed class OtaServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        public string Address { get; }

        public OtaServer(int port, string folder)
        {
            this.folder = folder;
            Address = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Address);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                using (HttpListenerResponse response = context.Response)
                {
                    byte[] body = Answer(context.Request.Url.AbsolutePath);
                    if (body == null)
                    {
                        response.StatusCode = 404;
                        continue;
                    }
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        private byte[] Answer(string path)
        {
            if (path == "/")
            {
                JObject info = JObject.Parse(File.ReadAllText(Path.Combine(folder, "version.json")));
                info["url"] = Address + (string)info["file"];
                return Encoding.UTF8.GetBytes(info.ToString());
            }
            string file = Path.Combine(folder, Path.GetFileName(Uri.UnescapeDataString(path)));
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            string folder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ota");
            using (OtaServer server = new OtaServer(port, folder))
            {
                Console.WriteLine("Update server stand-in at {0}, serving {1}. Enter stops it.", server.Address, folder);
                Console.ReadLine();
            }
        }
    }
}
