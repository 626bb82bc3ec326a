// Stand-in for BeatSaver's old song API, serving the songs of songs.json.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

public static class BeatSaverServer
{
    public static void Main(string[] args)
    {
        Start(args[0]);
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Start(string prefix)
    {
        JArray songs = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "songs.json")));
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                Serve(listener.GetContext(), songs);
            }
        }) { IsBackground = true }.Start();
    }

    // api/songs/detail/{key} answers {"song": ...} or 404, api/songs/search/all/{words} answers {"songs": [...]}
    private static void Serve(HttpListenerContext context, JArray songs)
    {
        string path = context.Request.Url.AbsolutePath;
        string query = Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
        JObject answer = null;
        JToken song = songs.FirstOrDefault(s => (string)s["key"] == query);
        if (path.StartsWith("/api/songs/detail/") && song != null)
        {
            answer = new JObject { ["song"] = song };
        }
        else if (path.StartsWith("/api/songs/search/all/"))
        {
            answer = new JObject { ["songs"] = new JArray(songs.Where(s => ((string)s["songName"]).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)) };
        }
        context.Response.StatusCode = answer == null ? 404 : 200;
        byte[] body = Encoding.UTF8.GetBytes(answer?.ToString() ?? "");
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }
}
