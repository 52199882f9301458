// The start: builds the scene, shows SplashView and runs the player loop; taps come from stdin, one a line
// ("View.Method args" or "View.field text"; an empty line just prints the screen).
using System;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Meldaren.Host
{
    public static class Program
    {
        static DateTime printAt = DateTime.MaxValue;

        public static void Main(string[] args)
        {
            int i = Array.IndexOf(args, "--device");
            var scene = Scene.Build(i >= 0 && i + 1 < args.Length ? args[i + 1] : "tv");

            var splash = scene.View("SplashView");
            if (splash != null) scene.Show(splash);
            else Debug.LogError("SplashView is not in the build");

            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var tap = line;
                    PlayerLoop.Post(() =>
                    {
                        var error = tap.Trim().Length == 0 ? null : scene.Tap(tap);
                        if (error != null) Console.WriteLine("? " + error);
                        printAt = DateTime.UtcNow.AddSeconds(0.5);  // what the tap shows, once its replies are in
                    });
                }
            }) { IsBackground = true }.Start();

            string shown = null;
            while (!PlayerLoop.QuitRequested)
            {
                PlayerLoop.Step();
                var visible = string.Join(",", scene.VisibleViews.Select(v => v.name));
                if (visible != shown || DateTime.UtcNow >= printAt)
                {
                    shown = visible;
                    printAt = DateTime.MaxValue;
                    Console.Write("--- screen ---\n" + scene.Screen());
                }
                Thread.Sleep(PlayerLoop.FramePauseMilliseconds);
            }
        }
    }
}
