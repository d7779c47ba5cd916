using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using PelveTro.API;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the app's scene from the start against a server stand-in of the test's own.</summary>
public abstract class AppTest : IDisposable
{
    protected EventServer server;
    protected readonly string dir = Directory.CreateTempSubdirectory().FullName;
    private readonly int port;

    protected AppTest(Func<string, string> editSeed = null)
    {
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        File.WriteAllText(Path.Combine(dir, "seed.json"), (editSeed ?? (s => s))(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))));
        StartServer();
        Enviroment.url = "http://localhost:" + port + "/";
        PlayerPrefs.file = Path.Combine(dir, "PlayerPrefs.json");
        Application.dataPath = dir;
        PhotoPickerManager.file = null;
    }

    /// <summary>Starts the app as a new process would: its scene anew, the scripts' statics as at load.</summary>
    protected void StartApp()
    {
        UnityEngine.Object.Destroy(App.canvas);
        Host.Frame();
        Interaction_Manager.ExistentPanels.Clear();
        Interaction_Manager.actualPanel = null;
        App.canvas = Scene.Build();
        App.canvas.SetActive(true);
        Until(() => Shown("Pannels/Login") || Shown("Pannels/Home"));
    }

    protected void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            App.Do(line);
            Host.Frame();
        }
    }

    /// <summary>Starts the server on the test's port, its state seeded anew; also brings it back after it was stopped.</summary>
    protected void StartServer() => server = new EventServer(port, Path.Combine(dir, "seed.json"));

    protected static void Until(Func<bool> done, float seconds = 5)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Host.Frame();
        }
    }

    protected static bool Shown(string path) => App.Find(path)?.activeInHierarchy == true;

    protected static string Text(string path) => App.Find(path).GetComponent<TextMeshProUGUI>().text;

    protected static Sprite Picture(string path) => App.Find(path).GetComponent<UnityEngine.UI.Image>().sprite;

    /// <summary>The components T that the screen shows under the path, in order.</summary>
    protected static T[] Under<T>(string path) => App.Find(path).GetComponentsInChildren<T>(false);

    protected int Points(int id) => (int?)server.Attendee(id.ToString())["points"] ?? 0;

    protected void Login(string cpf, string pwd)
    {
        Do("type Pannels/Login/FindUser/Cpf " + cpf, "tap Pannels/Login/FindUser/Find");
        Until(() => Shown("Pannels/Login/Auth"));
        Do("type Pannels/Login/Auth/Password " + pwd, "tap Pannels/Login/Auth/Enter");
        Until(() => Shown("Pannels/Home"));
    }

    /// <summary>A request of another attendee's app, straight to the server.</summary>
    protected string Post(string path, string form)
    {
        using var client = new HttpClient();
        return client.PostAsync(Enviroment.url + path, new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;
    }

    /// <summary>A picture file of that size, PNG or JPEG as its name says.</summary>
    protected string PictureFile(string name, int width, int height)
    {
        string file = Path.Combine(dir, name);
        var tex = new Texture2D(width, height);
        File.WriteAllBytes(file, name.EndsWith(".png") ? tex.EncodeToPNG() : tex.EncodeToJPG());
        return file;
    }

    protected static string Output(Action action)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(App.canvas);
        Host.Frame();
        server.Stop();
        Directory.Delete(dir, true);
    }
}
