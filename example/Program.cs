/*
 * Reads commands on a background thread into a blocking queue while the main thread runs frames,
 * taking at most one queued line after each frame and handing it to Do. Do resolves its path
 * argument with Find, which walks child names down from the canvas, and prints object trees with
 * Show. An exception from a command is logged and the loop goes on. The loop ends only after input
 * has closed and every queued line has been taken.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: does the host's part. It loads the app's scene, runs the frames and takes typed
/// commands from standard input until the input ends.
/// </summary>
public static class App
{
    public static GameObject canvas;

    public static void Main()
    {
        canvas = Scene.Build();
        canvas.SetActive(true);
        var lines = new BlockingCollection<string>();
        // Console.ReadLine blocks, so reading happens off the frame loop. CompleteAdding at the
        // end of input makes IsCompleted true once the queue is also empty.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        while (!lines.IsCompleted)
        {
            Host.Frame();
            try
            {
                // TryTake does not wait, so frames keep running while no line is pending.
                if (lines.TryTake(out string line))
                    Do(line);
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }
    }

    /// <summary>type PATH TEXT, tap PATH, scroll PATH VALUE, pick FILE, wait SECONDS or show [PATH].</summary>
    public static void Do(string line)
    {
        // A limit of three keeps the rest of the line whole: "type X/Cpf 12 34" gives words[2] =
        // "12 34".
        string[] words = line.Trim().Split(' ', 3);
        GameObject target = words.Length > 1 ? Find(words[1]) : canvas;
        switch (words[0])
        {
            case "pick":
                // Substring(5) drops the "pick " prefix of the trimmed line and keeps any spaces
                // inside the file name.
                PhotoPickerManager.file = line.Trim().Substring(5);
                return;
            case "wait":
                Host.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                return;
            case "type" when target != null:
                target.GetComponent<TMP_InputField>().text = words.Length > 2 ? words[2] : string.Empty;
                return;
            // A tap on an object that is inactive in the hierarchy falls through to the
            // not-on-the-screen case below.
            case "tap" when target != null && target.activeInHierarchy:
                target.GetComponent<Button>().onClick.Invoke();
                return;
            case "scroll" when target != null:
                target.GetComponent<ScrollRect>().verticalNormalizedPosition = float.Parse(words[2], CultureInfo.InvariantCulture);
                return;
            case "show" when target != null:
                Console.Write(Show(target));
                return;
            case "type" or "tap" or "scroll" or "show":
                Console.WriteLine(words[1] + " is not on the screen.");
                return;
            default:
                Console.WriteLine("Commands: type PATH TEXT, tap PATH, scroll PATH VALUE, pick FILE, wait SECONDS, show [PATH]");
                return;
        }
    }

    /// <summary>The object at PATH, the names from Canvas down; NAME#N is the Nth child of that name.</summary>
    public static GameObject Find(string path)
    {
        Transform t = canvas.transform;
        foreach (string part in path.Split('/'))
        {
            string[] name = part.Split('#');
            // Skip counts from 1: "Error#2" skips one match and takes the second child named
            // Error. With too few matches, FirstOrDefault gives null and Find returns null.
            t = t.Cast<Transform>().Where(c => c.name == name[0]).Skip(name.Length > 1 ? int.Parse(name[1]) - 1 : 0).FirstOrDefault();
            if (t == null)
                return null;
        }
        return t.gameObject;
    }

    /// <summary>The active objects under go, with their texts, input fields, pictures and animator states.</summary>
    public static string Show(GameObject go, int depth = 0)
    {
        // An inactive object hides its whole subtree, because the recursion below is never
        // reached.
        if (!go.activeSelf)
            return string.Empty;
        var screen = new StringBuilder(new string(' ', depth * 2) + go.name);
        foreach (var c in go.GetComponents<Component>())
        {
            // Each component appends its marker to the object's line, so a button prints as "Find
            // (button)", with its label text on the next line, indented two spaces more.
            screen.Append(c switch
            {
                TextMeshProUGUI text => " \"" + text.text.Replace("\n", "\\n") + "\"",
                TMP_InputField field => " [" + field.text + "]",
                Image image => image.sprite == null ? " <no picture>" : " <picture " + image.sprite.texture.width + "x" + image.sprite.texture.height + ">",
                Animator animator => " {" + animator.state + "}",
                Button => " (button)",
                CanvasGroup group when group.alpha < 1 => " (faded)",
                _ => string.Empty,
            });
        }
        screen.AppendLine();
        foreach (Transform child in go.transform)
            screen.Append(Show(child.gameObject, depth + 1));
        return screen.ToString();
    }
}
