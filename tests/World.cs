using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using Host;
using OpenMinimap.Tracking;
using UnityEngine;
using Xunit;

// The plugin's state is static, as it is in the game, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Each test starts on an empty world: the plugin loaded by the stand-in loader, the example
    // host's HUD, then the test's scene lines.
    internal static class World
    {
        public const string Map = "OpenMinimap.Minimap/Mask/Container/";
        public const string Strip = "OpenMinimap.Compass/Markers/";

        public static Scene Start(params string[] lines) => Start(true, lines);

        public static Scene Start(bool withRiskOfOptions, params string[] lines)
        {
            Engine.Reset();
            Chainloader.PluginInfos.Clear();
            return new Scene(withRiskOfOptions).Run(lines);
        }

        public static Scene Run(this Scene scene, params string[] lines)
        {
            foreach (var line in lines) scene.Run(line);
            return scene;
        }

        // What the lines print to standard output.
        public static string Output(Action run)
        {
            var saved = System.Console.Out;
            var output = new StringWriter();
            System.Console.SetOut(output);
            try
            {
                run();
            }
            finally
            {
                System.Console.SetOut(saved);
            }
            return output.ToString();
        }

        // An object under the canvas by its path of names; null where there is none.
        public static Transform Find(this Scene scene, string path)
        {
            var t = scene.Canvas.transform;
            foreach (var name in path.Split('/'))
            {
                t = Enumerable.Range(0, t.childCount).Select(t.GetChild).FirstOrDefault(c => c.name == name);
                if (t == null) return null;
            }
            return t;
        }

        public static bool Shown(this Scene scene, string path) => scene.Find(path).gameObject.activeInHierarchy;

        public static TrackedMarker Marker(string name) => MapScanner.All.SingleOrDefault(m => m.Source.name == name);
    }
}
