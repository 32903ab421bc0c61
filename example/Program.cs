// The example host: plays the game's part on the stand-ins in stubs/. It loads the plugin through
// the stand-in loader, builds a HUD as the game would, and runs a scene file one line at a time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Program
    {
        /// <summary>
        /// The first argument that does not start with "--" is the scene file, and any later
        /// non-flag argument is ignored. With no file, usage goes to standard error and the exit
        /// code is 2. Lines run in file order, and an exception from any line ends the program, so
        /// a scene stops at its first bad line.
        /// </summary>
        public static int Main(string[] args)
        {
            string file = args.FirstOrDefault(a => !a.StartsWith("--"));
            if (file == null)
            {
                System.Console.Error.WriteLine("usage: Host SCENE_FILE [--without-riskofoptions]");
                return 2;
            }
            var scene = new Scene(!args.Contains("--without-riskofoptions"));
            foreach (var line in File.ReadLines(file)) scene.Run(line);
            return 0;
        }
    }

    /// <summary>
    /// Objects maps the names given by spawn to their objects, so later verbs and member values can
    /// refer to them by name. Canvas is the root that dump prints.
    /// </summary>
    public sealed class Scene
    {
        public readonly Dictionary<string, GameObject> Objects = new Dictionary<string, GameObject>();
        public readonly GameObject Canvas;
        private readonly CameraRigController _rig;
        /// <summary>
        /// Null until the first stage verb. Each stage verb destroys the current stage object
        /// before making a new one.
        /// </summary>
        private GameObject _stage;

        public Scene(bool withRiskOfOptions = true)
        {
            // Without the flag, RiskOfOptions is not in the list, so Chainloader.PluginInfos has
            // no entry for it and the plugin's check for that dependency finds nothing. The
            // plugins are loaded before the HUD objects below exist.
            var plugins = new List<Assembly> { Assembly.Load("OpenMinimap") };
            if (withRiskOfOptions) plugins.Add(Assembly.Load("RiskOfOptions"));
            Chainloader.Load(plugins.ToArray());

            // The game's HUD: a canvas holding the HUD and its main panel, and a camera rig that
            // has no camera or body until the player spawns.
            Canvas = new GameObject("HUDSimple", typeof(RectTransform), typeof(Canvas));
            var panel = new GameObject("MainContainer", typeof(RectTransform));
            panel.transform.SetParent(Canvas.transform, false);
            _rig = new GameObject("CameraRig").AddComponent<CameraRigController>();
            var hud = Canvas.AddComponent<HUD>();
            hud.mainUIPanel = panel;
            hud.cameraRigController = _rig;
        }

        /// <summary>
        /// Everything from the first # onward is dropped and the rest is split on whitespace, so a
        /// blank or comment-only line does nothing. The first word picks the verb and the others
        /// are its arguments by position. A missing argument throws IndexOutOfRangeException and an
        /// unknown object name throws KeyNotFoundException, either of which ends the scene.
        /// </summary>
        public void Run(string line)
        {
            int comment = line.IndexOf('#');
            if (comment >= 0) line = line.Substring(0, comment);
            var w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            switch (w[0])
            {
                case "spawn":
                    var go = new GameObject(w[1]);
                    go.transform.position = new Vector3(Number(w[2]), Number(w[3]), Number(w[4]));
                    // Each comma-separated name must be a type in the RoR2 namespace of the game
                    // assembly, e.g. "spawn tp 10 0 -5 TeleporterInteraction chargeFraction=0.5".
                    // GetType with true throws when none matches. Components are added before the
                    // members are assigned so that Assign can find them.
                    foreach (var component in w[5].Split(','))
                        go.AddComponent(typeof(Stage).Assembly.GetType("RoR2." + component, true));
                    // A repeated name replaces the earlier entry without destroying the earlier
                    // object.
                    Objects[w[1]] = go;
                    Assign(go, w.Skip(6));
                    break;
                case "player":
                    Player(new Vector3(Number(w[1]), Number(w[2]), Number(w[3])), Number(w[4]));
                    break;
                case "set":
                    Assign(Objects[w[1]], w.Skip(2));
                    break;
                case "destroy":
                    UnityEngine.Object.Destroy(Objects[w[1]]);
                    break;
                case "stage":
                    UnityEngine.Object.Destroy(_stage);
                    _stage = new GameObject("Stage");
                    // The name token is optional and is the empty string when left out. SceneInfo
                    // is added before Stage so that the new scene definition is already in place
                    // when the Stage is added.
                    _stage.AddComponent<SceneInfo>().sceneDef = new SceneDef { nameToken = w.Length > 1 ? w[1] : "" };
                    _stage.AddComponent<Stage>();
                    break;
                case "frames":
                    // Runs w[1] frames, passing w[2], or 0.1 when absent, to Engine.Frame each
                    // time. For example, "frames 3 0.5" makes three calls with 0.5.
                    for (int i = 0; i < int.Parse(w[1]); i++) Engine.Frame(w.Length > 2 ? Number(w[2]) : 0.1f);
                    break;
                case "key":
                    // The key name is matched to a KeyCode ignoring case, so "key f2" holds F2.
                    Input.Hold((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
                    break;
                case "interact":
                    // Raises the interaction event with no interactor, passing the named object
                    // and the IInteractable component found on it.
                    GlobalEventManager.OnInteraction(null, Objects[w[1]].GetComponent<IInteractable>(), Objects[w[1]]);
                    break;
                case "kill":
                    // The death event is raised while the object still exists, so handlers can
                    // read the victim's body before it is destroyed. Here, as with destroy, the
                    // name stays in Objects.
                    GlobalEventManager.OnCharacterDeath(new DamageReport { victimBody = Objects[w[1]].GetComponent<CharacterBody>() });
                    UnityEngine.Object.Destroy(Objects[w[1]]);
                    break;
                case "option":
                    // Asks each loaded plugin's config in turn for section w[1] and key w[2], and
                    // takes the first bound entry. First throws when no plugin has that entry. The
                    // remaining words, joined by single spaces, are parsed as an edited config
                    // line, e.g. "option General Opacity 50".
                    var entry = Chainloader.PluginInfos.Values.Select(p => p.Instance.Config[w[1], w[2]]).First(e => e != null);
                    entry.SetSerializedValue(string.Join(" ", w.Skip(3)));
                    break;
                case "console":
                    RoR2.Console.Submit(string.Join(" ", w.Skip(1)));
                    break;
                case "dump":
                    Dump(Canvas.transform, 0);
                    break;
                default:
                    throw new FormatException($"unknown verb '{w[0]}'");
            }
        }

        // The local player: a player-controlled body on the player team, with the camera at its
        // place turned to the yaw. Called again, it moves and turns them.
        private void Player(Vector3 position, float yaw)
        {
            // Only a call that finds no target body creates the body and the camera. Later calls
            // just move and turn them.
            if (!_rig.targetBody)
            {
                var body = new GameObject("LocalPlayer");
                _rig.targetBody = body.AddComponent<CharacterBody>();
                _rig.targetBody.isPlayerControlled = true;
                body.AddComponent<TeamComponent>().teamIndex = TeamIndex.Player;
                _rig.sceneCam = new GameObject("SceneCamera").AddComponent<Camera>();
            }
            // The camera sits exactly at the body and turns only about the vertical axis, with
            // pitch and roll at zero. Yaw 90 turns the camera's forward from +Z to +X.
            _rig.targetBody.transform.position = position;
            _rig.sceneCam.transform.position = position;
            _rig.sceneCam.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
        }

        // MEMBER=VALUE on whichever component has that public field or property.
        private void Assign(GameObject go, IEnumerable<string> pairs)
        {
            // Each word is split at its first =, so a value may itself contain =. A word without =
            // makes IndexOf return -1, and Substring then throws. The first component, in
            // GetComponents order, that has a public field or property of that name receives the
            // value, and on that component a field is chosen over a property.
            foreach (var pair in pairs)
            {
                int eq = pair.IndexOf('=');
                string member = pair.Substring(0, eq), text = pair.Substring(eq + 1);
                var component = go.GetComponents<Component>()
                    .FirstOrDefault(c => c.GetType().GetField(member) != null || c.GetType().GetProperty(member) != null)
                    ?? throw new ArgumentException($"{go.name} has no member {member}");
                var field = component.GetType().GetField(member);
                if (field != null) field.SetValue(component, Parse(text, field.FieldType));
                else
                {
                    var property = component.GetType().GetProperty(member);
                    property.SetValue(component, Parse(text, property.PropertyType));
                }
            }
        }

        /// <summary>
        /// A PickupIndex takes an integer. GameObject and component members take an object name,
        /// and a component member gets the named object's component of the member's type. An enum
        /// takes a member name in any case. Anything else is converted with the invariant culture,
        /// e.g. "true" for a bool.
        /// </summary>
        private object Parse(string text, Type type)
        {
            if (type == typeof(PickupIndex)) return new PickupIndex(int.Parse(text));
            if (type == typeof(GameObject)) return Objects[text];
            if (typeof(Component).IsAssignableFrom(type)) return Objects[text].GetComponent(type);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Invariant culture, so "0.5" reads as one half whatever the machine's locale.
        /// </summary>
        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        // Each object under the canvas as it would be drawn, indented by depth; a hidden one is
        // listed once, without what it holds.
        private static void Dump(Transform parent, int depth)
        {
            // Children are printed in sibling order, depth first, indented two spaces per level.
            // Hidden is judged by the object's own active flag, not its parents', and a hidden
            // object's children are skipped.
            for (int i = 0; i < parent.childCount; i++)
            {
                var t = parent.GetChild(i);
                string line = new string(' ', depth * 2) + t.name;
                if (!t.gameObject.activeSelf)
                {
                    System.Console.WriteLine(line + " (hidden)");
                    continue;
                }
                // Only a RectTransform adds pos and size. The z angle is printed with at most one
                // decimal, so 359.96 prints as 360.
                if (t is RectTransform rect) line += $" pos={rect.anchoredPosition} size={rect.sizeDelta}";
                line += string.Format(CultureInfo.InvariantCulture, " rot={0:0.#}", t.localRotation.eulerAngles.z);
                var image = t.GetComponent<Image>();
                if (image) line += $" color={image.color}";
                var label = t.GetComponent<TextMeshProUGUI>();
                if (label) line += $" text=\"{label.text}\"";
                System.Console.WriteLine(line);
                Dump(t, depth + 1);
            }
        }
    }
}
