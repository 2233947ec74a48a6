// Small working replacement of the Too Many Cooks lobby list server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

// Runs a loopback HTTP server on the first argument's port: POST stores a unique eight-letter code
// under the lobby's port and returns it; DELETE by port removes it.
var lobbies = new Dictionary<int, string>();
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
listener.Start();
Console.WriteLine($"Lobby server listening on http://127.0.0.1:{args[0]}/");
while (true)
{
    var ctx = listener.GetContext();
    var req = ctx.Request;
    var path = req.Url.AbsolutePath.TrimEnd('/');
    int status = 404; string reply = "";
    if (req.HttpMethod == "POST" && path == "/tmc/lobbies")
    {
        status = 400;
        try
        {
            using var doc = JsonDocument.Parse(new StreamReader(req.InputStream).ReadToEnd());
            var o = doc.RootElement;
            if (o.ValueKind == JsonValueKind.Object && o.TryGetProperty("port", out var port) && port.TryGetInt32(out int p) && o.TryGetProperty("name", out _) && o.TryGetProperty("is_private", out _))
            {
                string code;
                do { code = ""; for (int i = 0; i < 8; i++) code += (char)('A' + Random.Shared.Next(26)); } while (lobbies.ContainsValue(code));
                lobbies[p] = code;
                status = 200; reply = JsonSerializer.Serialize(new Dictionary<string, string> { ["lobbycode"] = code });
            }
        }
        catch (JsonException) { }
    }
    else if (req.HttpMethod == "DELETE" && path.StartsWith("/tmc/lobbies/") && int.TryParse(path[13..], out int p) && lobbies.Remove(p)) status = 200;
    Console.WriteLine($"{req.HttpMethod} {req.Url.AbsolutePath} -> {status}");
    var bytes = Encoding.UTF8.GetBytes(reply);
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = "application/json";
    ctx.Response.OutputStream.Write(bytes);
    ctx.Response.Close();
}
