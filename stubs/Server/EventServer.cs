// Stand-in for the event's API server, which can't be had here. It answers each path of the app's
// API (see ../../../shared/DESIGN.md, "The API") from its own state, seeded from seed.json beside it,
// and serves the pictures that it receives at an address of its own.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

public class EventServer
{
    private readonly HttpListener listener = new HttpListener();
    private readonly JsonObject seed;
    private readonly string address;
    private readonly List<JsonObject> messages = new List<JsonObject>();
    private readonly List<JsonObject> posts = new List<JsonObject>();
    private readonly Dictionary<string, byte[]> pictures = new Dictionary<string, byte[]>();

    /// <summary>The questions sent to the presenters.</summary>
    public readonly List<JsonObject> questions = new List<JsonObject>();

    public static void Main(string[] args)
    {
        var server = new EventServer(args.Length > 0 ? int.Parse(args[0]) : 8080, args.Length > 1 ? args[1] : null);
        Console.WriteLine("Event API stand-in listening at " + server.address);
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Listens on localhost at the port, its state seeded from the file (seed.json beside it by default).</summary>
    public EventServer(int port, string seedFile = null)
    {
        seed = JsonNode.Parse(File.ReadAllText(seedFile ?? Path.Combine(AppContext.BaseDirectory, "seed.json"))).AsObject();
        address = "http://localhost:" + port + "/";
        listener.Prefixes.Add(address);
        listener.Start();
        Task.Run(Serve);
    }

    public void Stop() => listener.Close();

    /// <summary>The attendee of that id, as the state holds it (points included).</summary>
    public JsonObject Attendee(string id) => seed["attendees"].AsArray().Select(a => a.AsObject()).FirstOrDefault(a => a["id"].ToString() == id);

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            byte[] body;
            string path = context.Request.Url.AbsolutePath.Trim('/');
            lock (this)
            {
                if (context.Request.HttpMethod == "GET")
                {
                    context.Response.StatusCode = pictures.TryGetValue(path, out body) ? 200 : 404;
                    body ??= Array.Empty<byte>();
                }
                else
                {
                    string form = new StreamReader(context.Request.InputStream).ReadToEnd();
                    body = Encoding.UTF8.GetBytes(Answer(path, HttpUtility.ParseQueryString(form)));
                }
            }
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }
    }

    private static string Now() => DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

    private static string Bool(bool value) => value ? "true" : "false";

    private static string List(IEnumerable<JsonNode> items) => new JsonArray(items.Select(i => i.DeepClone()).ToArray()).ToJsonString();

    private string Answer(string path, NameValueCollection f)
    {
        JsonObject user = Attendee(f["id"] ?? f["idUser"] ?? f["idUserSender"]);
        switch (path)
        {
            case "app/info":
                return new JsonObject { ["appInfo"] = seed["appInfo"].DeepClone() }.ToJsonString();
            case "user/get":
                user = f["cpf"] != null ? seed["attendees"].AsArray().Select(a => a.AsObject()).FirstOrDefault(a => (string)a["cpf"] == f["cpf"]) : user;
                if (user == null)
                    return "User not found.";
                return new JsonObject
                {
                    ["id"] = (int)user["id"], ["title"] = (string)user["title"], ["name"] = (string)user["name"],
                    ["surname"] = (string)user["surname"], ["email"] = (string)user["email"], ["cpf"] = (string)user["cpf"],
                    ["flight1"] = (string)user["flight1"], ["flight2"] = (string)user["flight2"],
                    ["hasPwd"] = (string)user["pwd"] != "", ["photo"] = (string)user["photo"] ?? "",
                    ["userInfo"] = new JsonArray(new JsonObject { ["campo"] = "Agenda", ["valor"] = (string)user["schedule"] }),
                }.ToJsonString();
            case "user/auth":
                return Bool(user != null && (string)user["pwd"] != "" && (string)user["pwd"] == f["pwd"]);
            case "user/change":
                if (user != null && !string.IsNullOrEmpty(f["pwd"]))
                    user["pwd"] = f["pwd"];
                else if (user != null && Keep(f["photo"]) is string photo)
                    user["photo"] = photo;
                else
                    return "false";
                return "true";
            case "messages/get":
                IEnumerable<JsonObject> found = f["endId"] != null ? messages.Where(m => (int)m["id"] > int.Parse(f["endId"]))
                    : f["startId"] != null ? messages.Where(m => (int)m["id"] < int.Parse(f["startId"])).TakeLast(int.Parse(f["quantity"]))
                    : f["quantity"] != null ? messages.TakeLast(int.Parse(f["quantity"])) : Enumerable.Empty<JsonObject>();
                return found.Any() ? List(found) : "false";
            case "messages/add":
                if (f["idUser"] == null)
                    return "Parameter User ID required.";
                if (user == null)
                    return "false";
                messages.Add(new JsonObject { ["id"] = messages.Count + 1, ["idUser"] = (int)user["id"], ["name"] = (string)user["name"], ["message"] = f["message"], ["postTime"] = Now() });
                return "true";
            case "ranking/add":
                if (user == null || !int.TryParse(f["points"], out int points) || f["source"] == null && (f["idQuizz"] == null || f["idAnswer"] == null))
                    return "false";
                user["points"] = ((int?)user["points"] ?? 0) + points;
                return "true";
            case "photos/get":
                return posts.Count > 0 ? posts[^1].ToJsonString() : "false";
            case "photos/getPrevious":
                JsonObject previous = posts.LastOrDefault(p => (int)p["photo"]["id"] < int.Parse(f["id"] ?? "0"));
                return previous != null ? previous.ToJsonString() : "false";
            case "photos/add":
                if (user == null || Keep(f["image"]) is not string image)
                    return "false";
                posts.Add(new JsonObject
                {
                    ["user"] = new JsonObject { ["name"] = (string)user["name"], ["surname"] = (string)user["surname"], ["photo"] = (string)user["photo"] ?? "" },
                    ["photo"] = new JsonObject { ["id"] = posts.Count + 1, ["shotTime"] = Now(), ["description"] = f["description"], ["image"] = image },
                });
                return "true";
            case "schedules":
                return List(seed["schedule"].AsArray().Where(s => (string)s["code"] == f["code"])
                    .Select(s => new JsonObject { ["startDate"] = (string)s["startDate"], ["endDate"] = (string)s["endDate"], ["description"] = (string)s["description"] }));
            case "messages/isActive":
                return Bool((bool)seed["questionsOpen"]);
            case "messages/addPresentationMessage":
                if (user == null || string.IsNullOrEmpty(f["message"]))
                    return "false";
                questions.Add(new JsonObject { ["idUserSender"] = (int)user["id"], ["message"] = f["message"], ["time"] = Now() });
                return "true";
            case "menu":
                JsonNode info = seed["eventInfo"];
                return f["version"] == info["version"].ToString() ? "true" : info.ToJsonString();
            default:
                if (path.StartsWith("quiz/"))
                {
                    if (string.IsNullOrEmpty(f["code"]))
                        return "Parameter code required.";
                    var quiz = seed["quiz"].AsArray().Where(q => (string)q["code"] == f["code"]);
                    return quiz.Any() ? List(quiz) : "Quiz not found.";
                }
                return "error: no such path " + path;
        }
    }

    /// <summary>Keeps a base64 picture and gives the address that serves it; null when it isn't base64.</summary>
    private string Keep(string base64)
    {
        byte[] bytes = new byte[(base64 ?? "").Length];
        if (string.IsNullOrEmpty(base64) || !Convert.TryFromBase64String(base64, bytes, out int length))
            return null;
        string name = "pictures/" + (pictures.Count + 1) + ".jpg";
        pictures[name] = bytes[..length];
        return address + name;
    }
}
