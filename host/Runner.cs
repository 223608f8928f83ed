// The start: plays the Unity player's part. It loads the menu, steps frames at the game's own pace
// and delivers each line typed on standard input as a tap on the object the line names.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace Host
{
    public static class Runner
    {
        const float FrameTime = 1f / 60f;
        const float MaxFrameTime = 1f / 3f;
        // Typed lines are tapped no faster than a hand taps, and each waits a while for its object
        // to show (a chip button shows only when the human may bet).
        const float TapGap = 0.8f;
        const float TapPatience = 30f;
        const float AfterInput = 0.5f;

        // A fresh world, as a new process has it: the engine reset, the game's caches of players,
        // scene lookups and achievements emptied, scenes registered, the menu loaded (one frame).
        public static void Start()
        {
            EngineLoop.Reset();
            Players.NewGame(4);
            Players.ClearPlayerSeats();
            UIElements.Reset();
            AchievementsManager.Progress = null;
            Watch.Reset();
            Scenes.RegisterAll();
            Application.LoadLevel("menu");
            Frames(1, FrameTime);
        }

        // A tap on the object named as GameObject.Find takes it (a name, "A/B" or "/A/B"): false when
        // no such object is on screen or its button is disabled. "Name=0.5" drags a slider instead,
        // "Name=text" types the text into an input.
        public static bool Click(string target)
        {
            int eq = target.IndexOf('=');
            GameObject go = GameObject.Find(eq < 0 ? target : target.Substring(0, eq));
            if (go == null)
                return false;
            if (eq >= 0)
                return Slide(go, target.Substring(eq + 1));
            UIButton button = go.GetComponent<UIButton>();
            if (button != null && !button.isEnabled)
                return false;
            Console.WriteLine("> " + target);
            go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            return true;
        }

        static bool Slide(GameObject go, string value)
        {
            UIInput input = go.GetComponent<UIInput>();
            if (input != null)
            {
                Console.WriteLine("> " + go.name + " = " + value);
                input.value = value;
                return true;
            }
            UIProgressBar bar = go.GetComponent<UIProgressBar>();
            float v;
            if (bar == null || !float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                return false;
            Console.WriteLine("> " + go.name + " = " + value);
            bar.value = v;
            return true;
        }

        public static void Frames(int n, float dt)
        {
            for (int i = 0; i < n; i++)
            {
                EngineLoop.Step(dt);
                Watch.Poll();
            }
        }

        public static int Main(string[] args)
        {
            Start();
            Console.WriteLine("[host] type the name of a button to tap it (the [buttons] lines list them); end of input quits");
            ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
            int inputEnded = 0;
            Thread reader = new Thread(() =>
            {
                string read;
                while ((read = Console.In.ReadLine()) != null)
                    lines.Enqueue(read.Trim());
                Interlocked.Exchange(ref inputEnded, 1);
            });
            reader.IsBackground = true;
            reader.Start();

            Stopwatch clock = Stopwatch.StartNew();
            double last = 0.0;
            string tap = null;
            bool told = false;
            // The first tap, too, comes a hand's moment after the menu shows (its start-up waits 0.1 s).
            float tapSince = 0f, nextTap = TapGap, endAt = -1f;
            while (!EngineLoop.QuitRequested)
            {
                float now = Time.time;
                string line;
                if (tap == null && lines.TryDequeue(out line) && line.Length > 0 && !line.StartsWith("#"))
                {
                    tap = line;
                    tapSince = now;
                    told = false;
                }
                if (tap != null && now >= nextTap)
                {
                    if (Click(tap))
                    {
                        tap = null;
                        nextTap = now + TapGap;
                    }
                    else if (now - tapSince > TapPatience)
                    {
                        Console.WriteLine("[host] nothing to tap named '" + tap + "'");
                        tap = null;
                    }
                    else if (!told)
                    {
                        Console.WriteLine("[host] waiting for '" + tap + "' to show");
                        told = true;
                    }
                }
                if (Volatile.Read(ref inputEnded) == 1 && tap == null && lines.IsEmpty)
                {
                    if (endAt < 0f)
                        endAt = now + AfterInput;
                    else if (now >= endAt)
                        break;
                }

                double t = clock.Elapsed.TotalSeconds;
                Frames(1, (float)Math.Min(t - last, MaxFrameTime));
                last = t;
                double rest = last + FrameTime - clock.Elapsed.TotalSeconds;
                if (rest > 0.0)
                    Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
            // As Unity does on quitting: every object hears OnApplicationQuit, where the game saves.
            foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
                go.SendMessage("OnApplicationQuit", SendMessageOptions.DontRequireReceiver);
            Watch.Flush();
            return 0;
        }
    }
}
