// Stand-in for the SMTP server that MesReport.Cron's WIP e-mail push (车间生产在制明细推送_白班 / _夜班) sends its
// xlsx report to, reached through the mes_report variable email-push-smtp-address ("host:port").
// Written from that caller alone: it speaks the plain SMTP the sender uses (EHLO/HELO, MAIL FROM,
// RCPT TO, DATA, RSET, NOOP, QUIT, no AUTH or TLS) and keeps every message it accepts as a .eml file
// in a folder. Start: dotnet SmtpServer.dll [--port=2525] [--dir=mail]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Arg(string name) => args.FirstOrDefault(x => x.StartsWith(name))?.Substring(name.Length);
            var server = Start(int.Parse(Arg("--port=") ?? "2525"), Arg("--dir=") ?? Path.Combine(AppContext.BaseDirectory, "mail"));
            Console.WriteLine("SMTP stand-in on 127.0.0.1:" + server.Port + ", mail in " + server.Folder);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Listens on 127.0.0.1 at the port (0 picks a free one) and saves each message in the folder.</summary>
        public static Server Start(int port, string folder)
        {
            Directory.CreateDirectory(folder);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var server = new Server { Port = ((IPEndPoint)listener.LocalEndpoint).Port, Folder = folder, Listener = listener };
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch { return; }
                    new Thread(() => Serve(client, folder)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return server;
        }

        static void Serve(TcpClient client, string folder)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, new UTF8Encoding(false)))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 127.0.0.1 SMTP stand-in");
                string from = null;
                var to = new List<string>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var command = line.Length < 4 ? line.ToUpperInvariant() : line.Substring(0, 4).ToUpperInvariant();
                    if (command == "EHLO" || command == "HELO") writer.WriteLine("250 127.0.0.1");
                    else if (command == "MAIL") { from = Address(line); to.Clear(); writer.WriteLine("250 OK"); }
                    else if (command == "RCPT")
                    {
                        if (from == null) { writer.WriteLine("503 MAIL first"); continue; }
                        to.Add(Address(line));
                        writer.WriteLine("250 OK");
                    }
                    else if (command == "DATA")
                    {
                        if (to.Count < 1) { writer.WriteLine("503 RCPT first"); continue; }
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        var message = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".") message.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        var file = Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("n").Substring(0, 8) + ".eml");
                        File.WriteAllText(file, "X-Envelope-From: " + from + "\r\nX-Envelope-To: " + string.Join(", ", to) + "\r\n" + message);
                        from = null;
                        to.Clear();
                        writer.WriteLine("250 OK queued");
                    }
                    else if (command == "RSET") { from = null; to.Clear(); writer.WriteLine("250 OK"); }
                    else if (command == "NOOP") writer.WriteLine("250 OK");
                    else if (command == "QUIT") { writer.WriteLine("221 Bye"); return; }
                    else writer.WriteLine("502 Command not implemented");
                }
            }
        }

        /// <summary>The address between angle brackets of MAIL FROM:&lt;a&gt; or RCPT TO:&lt;a&gt;.</summary>
        static string Address(string line)
        {
            var open = line.IndexOf('<');
            var close = line.IndexOf('>', open + 1);
            return open < 0 || close < 0 ? line.Substring(line.IndexOf(':') + 1).Trim() : line.Substring(open + 1, close - open - 1);
        }
    }

    /// <summary>A running stand-in.</summary>
    public sealed class Server : IDisposable
    {
        public int Port { get; internal set; }

        public string Folder { get; internal set; }

        internal TcpListener Listener { get; set; }

        /// <summary>The messages received so far, oldest first.</summary>
        public string[] Messages => Directory.GetFiles(Folder, "*.eml").OrderBy(x => x).Select(File.ReadAllText).ToArray();

        public void Dispose() => Listener.Stop();
    }
}
