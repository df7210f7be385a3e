// Stands in for the game's server: a plain HTTP(S) server on one port (any Host, proxy requests too) that answers
// ServerActions' actions (see GameData.cs). Settings: --port N (or GAME_SERVER_PORT, default 8080),
// --data DIR (or GAME_SERVER_DATA, default ~/.local/share/SuperFarmServer), --config FILE (configuration.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer;

public static class Program
{
    public static void Main(string[] args)
    {
        int port = int.Parse(Setting(args, "--port", "GAME_SERVER_PORT", "8080"));
        string dataDir = Setting(args, "--data", "GAME_SERVER_DATA",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SuperFarmServer"));
        string config = Setting(args, "--config", "GAME_SERVER_CONFIG", Path.Combine(AppContext.BaseDirectory, "configuration.json"));

        Start(port, new GameData(dataDir, config));
        Console.WriteLine("Game server stand-in on port " + port + ", data in " + dataDir);
        Thread.Sleep(Timeout.Infinite);
    }

    // Listens on all interfaces (port 0: any free port) and serves each connection in the background.
    public static TcpListener Start(int port, GameData data)
    {
        var listener = new TcpListener(IPAddress.Any, port);
        listener.Start();
        Task.Run(() =>
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client, data));
            }
        });

        return listener;
    }

    static string Setting(string[] args, string name, string env, string fallback)
    {
        int index = Array.IndexOf(args, name);
        if (index >= 0 && index + 1 < args.Length)
            return args[index + 1];

        return Environment.GetEnvironmentVariable(env) ?? fallback;
    }

    // The https certificate for the game's host (game-api.example); a run trusts it through SSL_CERT_FILE (see README).
    static readonly X509Certificate2 Certificate = X509Certificate2.CreateFromPemFile(
        Path.Combine(AppContext.BaseDirectory, "game-api.example.crt"), Path.Combine(AppContext.BaseDirectory, "game-api.example.key"));

    // One request a connection: request line, headers, a Content-Length body; the answer closes the connection.
    // An https request comes through the proxy as CONNECT, then TLS with the request inside.
    static void Serve(TcpClient client, GameData data)
    {
        using (client)
        {
            Stream stream = client.GetStream();
            try
            {
                string head = ReadHead(stream);
                if (head != null && head.StartsWith("CONNECT "))
                {
                    stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                    var tls = new SslStream(stream);
                    stream = tls;
                    tls.AuthenticateAsServer(Certificate);
                    head = ReadHead(stream);
                }
                if (head == null)
                    return;

                string[] lines = head.Split("\r\n");
                string[] requestLine = lines[0].Split(' ');
                int contentLength = 0;
                foreach (string line in lines)
                {
                    if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        contentLength = int.Parse(line.Substring(15).Trim());
                }

                byte[] body = new byte[contentLength];
                for (int read = 0; read < contentLength;)
                {
                    int count = stream.Read(body, read, contentLength - read);
                    if (count == 0)
                        break;
                    read += count;
                }

                // The target is absolute ("http://game-api.example/mobile_one/?...") through a proxy, or a path.
                string target = requestLine.Length > 1 ? requestLine[1] : "/";
                int query = target.IndexOf('?');
                var parameters = ParseForm(query >= 0 ? target.Substring(query + 1) : string.Empty);
                foreach (var pair in ParseForm(Encoding.UTF8.GetString(body)))
                    parameters[pair.Key] = pair.Value;

                string status = "200 OK";
                string answer;
                if (requestLine[0] != "GET" && requestLine[0] != "POST")
                {
                    status = "405 Method Not Allowed";
                    answer = string.Empty;
                }
                else
                {
                    answer = data.Answer(parameters);
                }

                string shown = answer.Replace("\n", " ");
                Console.WriteLine(requestLine[0] + " " + (parameters.ContainsKey("action") ? parameters["action"] : target) + " -> " +
                                  (shown.Length > 80 ? shown.Substring(0, 80) + "..." : shown));

                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " +
                                                        bytes.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(header, 0, header.Length);
                stream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                Console.WriteLine("Request failed: " + e.Message);
            }
            finally
            {
                stream.Dispose();
            }
        }
    }

    static string ReadHead(Stream stream)
    {
        var head = new List<byte>();
        while (head.Count < 65536)
        {
            int b = stream.ReadByte();
            if (b < 0)
                return null;

            head.Add((byte)b);
            int n = head.Count;
            if (n >= 4 && head[n - 4] == '\r' && head[n - 3] == '\n' && head[n - 2] == '\r' && head[n - 1] == '\n')
                return Encoding.ASCII.GetString(head.ToArray(), 0, n - 4);
        }

        return null;
    }

    static Dictionary<string, string> ParseForm(string form)
    {
        var result = new Dictionary<string, string>();
        foreach (string pair in form.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int equals = pair.IndexOf('=');
            string key = WebUtility.UrlDecode(equals >= 0 ? pair.Substring(0, equals) : pair);
            result[key] = equals >= 0 ? WebUtility.UrlDecode(pair.Substring(equals + 1)) : string.Empty;
        }

        return result;
    }
}
