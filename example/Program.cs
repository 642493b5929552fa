// The start, doing the engine's part: it makes the persistent GameManager, registers the scene
// "MainGame" that Scene.Build makes, loads it, and runs typed commands from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        Boot();
        for(string line; (line = Console.ReadLine()) != null;){
            try {
                Command(line);
            } catch(Exception e){
                Console.WriteLine("Error: " + e.Message);
            }
        }
    }

    public static void Boot()
    {
        Engine.Reset();
        // As the inspector would hold it.
        new GameObject("GameManager").AddComponent<GameManager>().hiScores = new List<int> { 100, 200, 300, 400, 500 };
        SceneManager.scenes["MainGame"] = Scene.Build;
        SceneManager.LoadScene("MainGame");
        // One frame loads the scene, the next starts it.
        Engine.Frame();
        Engine.Frame();
    }

    // One command a line; each runs at least one frame.
    public static void Command(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        var player = ReInput.players.GetPlayer(words.FirstOrDefault() == "2" ? 1 : 0);
        if(words.FirstOrDefault() == "2"){ words.RemoveAt(0); }
        if(words.Count == 0){ return; }
        float number = words.Count > 1 && float.TryParse(words.Last(), NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : 0f;
        switch(words[0]){
            case "click":
                Find<Button>(words[1])?.onClick.Invoke();
                break;
            case "slide":
                var slider = Find<Slider>(words[1]);
                if(slider != null){
                    slider.value = number;
                    slider.onEndDrag.Invoke();
                }
                break;
            case "left":
            case "right":
                player.values["Horizontal"] = words[0] == "left" ? -1f : 1f;
                Run(number);
                player.values["Horizontal"] = 0f;
                return;
            case "drop":
                // Pressed on the first frame, then held for the rest of the given time.
                player.down.Add("Drop");
                Run(0f);
                player.down.Clear();
                if(number > 0f){ Run(number - Time.deltaTime); }
                return;
            case "esc":
                Input.down.Add(KeyCode.Escape);
                break;
            case "wait":
                Run(number);
                return;
            case "show":
                Show();
                return;
            default:
                Console.WriteLine("unknown command: " + line);
                return;
        }
        Run(0f);
    }

    static T Find<T>(string name) where T : Component
    {
        var found = GameObject.Find(name)?.GetComponent<T>();
        if(found == null){ Console.WriteLine($"no active {typeof(T).Name} {name}"); }
        return found;
    }

    // The frames of that much game time, at least one.
    static void Run(float seconds)
    {
        for(int i = Math.Max(1, (int)Math.Round(seconds / Time.deltaTime)); i > 0; i--){ Engine.Frame(); }
    }

    // The text screen: each active object by path, with what it shows.
    static void Show()
    {
        foreach(var g in Engine.objects.Where(g => g.activeInHierarchy)){
            Console.WriteLine(Path(g.transform) + string.Concat(g.components.Select(c => c switch {
                Text t => $" \"{t.text.Replace("\n", " | ")}\"",
                Image i => $" fill {i.fillAmount:0.##}",
                Slider s => $" value {s.value:0.##}",
                Button b => b == Button.selected ? " (selected)" : "",
                FacePiece f => $" piece {f.index}",
                SpriteRenderer r => $" alpha {r.color.a:0.##}",
                Transform t when !(t is RectTransform) || t.localPosition.y != 0f => $" at {t.position}",
                _ => ""
            })));
        }
    }

    static string Path(Transform t) => t.parent is null ? t.gameObject.name : Path(t.parent) + "/" + t.gameObject.name;
}
