/*
 * Binds every plugin setting to a BepInEx config file in a fixed order and keeps each bound entry
 * so it can be offered to Risk Of Options afterwards. The constructor binds the general, minimap
 * and compass settings, then four settings for each MapKind in a section of its own, with every
 * Bind routed through Add into _entries. Numeric settings get an acceptable range, which clamps
 * their values and later supplies the slider ends. RegisterRiskOfOptions walks _entries, so it is
 * only useful after construction, and it reaches the Risk Of Options types only when that plugin
 * is loaded. Per-kind defaults come from KindColor and KindSize.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using OpenMinimap.Tracking;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;

namespace OpenMinimap.Config
{
    // Every setting the views read, bound in the plugin's config file. The views read Value each
    // frame, so edits apply at once.
    public sealed class MinimapConfig
    {
        private const string General = "General";
        private const string Minimap = "Minimap";
        private const string Compass = "Compass";

        private readonly ConfigFile _file;
        /// <summary>
        /// Every bound entry in binding order, one Risk Of Options option each.
        /// </summary>
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>(128);

        public readonly ConfigEntry<bool> Enabled;
        public readonly ConfigEntry<KeyboardShortcut> ToggleKey;
        public readonly ConfigEntry<DisplayMode> Display;
        public readonly ConfigEntry<float> Opacity;
        public readonly ConfigEntry<float> IconScale;
        public readonly ConfigEntry<bool> ElevationArrows;
        public readonly ConfigEntry<float> ElevationThreshold;

        public readonly ConfigEntry<int> MapSize;
        public readonly ConfigEntry<float> MapOffsetX;
        public readonly ConfigEntry<float> MapOffsetY;
        public readonly ConfigEntry<MapShape> Shape;
        public readonly ConfigEntry<MapOrientation> Orientation;
        public readonly ConfigEntry<float> Zoom;
        public readonly ConfigEntry<bool> ClampToEdge;
        public readonly ConfigEntry<bool> ShowViewCone;
        public readonly ConfigEntry<bool> ShowDistanceRings;
        public readonly ConfigEntry<float> DistanceRingSpacing;
        public readonly ConfigEntry<bool> ShowNorthMarker;
        public readonly ConfigEntry<bool> ShowStageInfo;

        public readonly ConfigEntry<float> CompassWidth;
        public readonly ConfigEntry<float> CompassOffsetY;
        public readonly ConfigEntry<bool> CompassInvert;
        public readonly ConfigEntry<bool> CompassIntercardinals;
        public readonly ConfigEntry<bool> CompassTicks;
        public readonly ConfigEntry<bool> CompassClampMarkers;
        public readonly ConfigEntry<bool> CompassCenterBoost;
        public readonly ConfigEntry<bool> CompassDistanceLabels;

        /// <summary>
        /// The constructor fills this with an entry for every defined MapKind, so indexing by a
        /// defined kind always finds one. A number cast to MapKind that names no member would throw
        /// KeyNotFoundException here and in IsKindVisible.
        /// </summary>
        public readonly Dictionary<MapKind, KindSettings> Kinds = new Dictionary<MapKind, KindSettings>();

        public MinimapConfig(ConfigFile file)
        {
            _file = file;

            // Binding order here is the order of _entries, and so the order in which AddOptions
            // hands the options to Risk Of Options.
            Enabled = Bind(General, nameof(Enabled), true, "Show the HUD widgets.");
            ToggleKey = Bind(General, nameof(ToggleKey), new KeyboardShortcut(KeyCode.F2), "Key that turns the widgets off and on.");
            Display = Bind(General, nameof(Display), DisplayMode.Minimap, "Show the minimap, the compass or both.");
            // Values outside the bound range are clamped on assignment. For example, Opacity set
            // to 5 reads back as 10, and 150 reads back as 100.
            Opacity = Bind(General, nameof(Opacity), 90f, "Opacity of both widgets, in percent.", 10f, 100f);
            IconScale = Bind(General, nameof(IconScale), 1f, "Scale of every marker icon.", 0.5f, 3f);
            ElevationArrows = Bind(General, nameof(ElevationArrows), true, "Mark icons well above or below you with a chevron.");
            ElevationThreshold = Bind(General, nameof(ElevationThreshold), 8f, "Height difference, in metres, that shows a chevron.", 1f, 50f);

            // MapSize is bound with int bounds, so it is the ConfigEntry<int> whose range
            // AddOptions casts to AcceptableValueRange<int> for an int slider.
            MapSize = Bind(Minimap, nameof(MapSize), 280, "Diameter of the minimap, in pixels.", 120, 600);
            MapOffsetX = Bind(Minimap, nameof(MapOffsetX), 20f, "Distance from the right screen edge, in pixels.", 0f, 1000f);
            MapOffsetY = Bind(Minimap, nameof(MapOffsetY), 20f, "Distance from the top screen edge, in pixels.", 0f, 1000f);
            Shape = Bind(Minimap, nameof(Shape), MapShape.Circle, "Shape of the minimap.");
            Orientation = Bind(Minimap, nameof(Orientation), MapOrientation.RotateWithPlayer, "Turn the map with the camera, or keep north up.");
            Zoom = Bind(Minimap, nameof(Zoom), 1.5f, "Pixels per metre.", 0.25f, 5f);
            ClampToEdge = Bind(Minimap, nameof(ClampToEdge), true, "Pin markers beyond the map's range to its rim instead of hiding them.");
            ShowViewCone = Bind(Minimap, nameof(ShowViewCone), true, "Show the camera's view cone.");
            ShowDistanceRings = Bind(Minimap, nameof(ShowDistanceRings), true, "Show distance rings.");
            DistanceRingSpacing = Bind(Minimap, nameof(DistanceRingSpacing), 25f, "Metres between distance rings.", 10f, 200f);
            ShowNorthMarker = Bind(Minimap, nameof(ShowNorthMarker), true, "Show the N on the rim.");
            ShowStageInfo = Bind(Minimap, nameof(ShowStageInfo), true, "Show the stage name and teleporter distance below the map.");

            CompassWidth = Bind(Compass, nameof(CompassWidth), 480f, "Width of the compass strip, in pixels.", 200f, 1200f);
            CompassOffsetY = Bind(Compass, nameof(CompassOffsetY), 24f, "Distance from the top screen edge, in pixels.", 0f, 500f);
            CompassInvert = Bind(Compass, nameof(CompassInvert), false, "Mirror the strip.");
            CompassIntercardinals = Bind(Compass, nameof(CompassIntercardinals), true, "Show NE, SE, SW and NW.");
            CompassTicks = Bind(Compass, nameof(CompassTicks), true, "Show a tick every 15 degrees.");
            CompassClampMarkers = Bind(Compass, nameof(CompassClampMarkers), true, "Pin markers outside the strip to its edges instead of hiding them.");
            CompassCenterBoost = Bind(Compass, nameof(CompassCenterBoost), true, "Draw markers near the centre larger and brighter.");
            CompassDistanceLabels = Bind(Compass, nameof(CompassDistanceLabels), true, "Show each marker's distance under it.");

            // Enum.GetValues yields the defined kinds in ascending value order. Each kind gets a
            // section named after it, e.g. Kind.Chest, holding the same four keys: Enabled, Icon,
            // Color and Size.
            foreach (MapKind kind in Enum.GetValues(typeof(MapKind)))
            {
                string section = "Kind." + kind;
                Kinds[kind] = new KindSettings
                {
                    Enabled = Bind(section, "Enabled", true, $"Show {kind} markers."),
                    Icon = Bind(section, "Icon", MapIcon.InGame, $"Icon of {kind} markers: the in-game icon or a shape."),
                    Color = Bind(section, "Color", KindColor(kind), $"Colour of {kind} markers."),
                    Size = Bind(section, "Size", KindSize(kind), $"Size of {kind} markers, in pixels.", 4f, 48f),
                };
            }
        }

        /// <summary>
        /// Reads the live Enabled value, so a toggled kind shows or hides on the next call.
        /// </summary>
        public bool IsKindVisible(MapKind kind) => Kinds[kind].Enabled.Value;

        /// <summary>
        /// Only enters AddOptions, the one method that names Risk Of Options types, when the loader
        /// has that plugin, so the plugin loads and runs without its assembly.
        /// </summary>
        public void RegisterRiskOfOptions(string guid, string description, string name)
        {
            // The GUID comes from Plugin's own BepInDependency attribute rather than being
            // repeated here. GetCustomAttribute throws AmbiguousMatchException if Plugin carries
            // more than one, since the attribute allows multiples. It returns null if Plugin
            // carries none, and reading DependencyGUID then throws.
            string dependency = typeof(Plugin).GetCustomAttribute<BepInDependency>().DependencyGUID;
            if (Chainloader.PluginInfos.ContainsKey(dependency)) AddOptions(guid, description, name);
        }

        /// <summary>
        /// NoInlining keeps AddOptions a separate method for the JIT, so its references to Risk Of
        /// Options types are resolved only when it is actually called, not when
        /// RegisterRiskOfOptions is compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddOptions(string guid, string description, string name)
        {
            // The mod description is set once, before any option is added, under the same guid and
            // name that every option uses.
            ModSettingsManager.SetModDescription(description, guid, name);
            foreach (var entry in _entries)
            {
                BaseOption option;
                switch (entry)
                {
                    case ConfigEntry<bool> check:
                        option = new CheckBoxOption(check);
                        break;
                    // Every int and float setting has to be bound through the ranged Bind. With
                    // the unranged one, AcceptableValues is null, the cast yields null, and
                    // reading MinValue throws NullReferenceException.
                    case ConfigEntry<int> whole:
                        var wholeRange = (AcceptableValueRange<int>)whole.Description.AcceptableValues;
                        option = new IntSliderOption(whole, new IntSliderConfig { min = wholeRange.MinValue, max = wholeRange.MaxValue });
                        break;
                    case ConfigEntry<float> number:
                        var range = (AcceptableValueRange<float>)number.Description.AcceptableValues;
                        option = new SliderOption(number, new SliderConfig { min = range.MinValue, max = range.MaxValue });
                        break;
                    case ConfigEntry<Color> color:
                        option = new ColorOption(color);
                        break;
                    case ConfigEntry<KeyboardShortcut> key:
                        option = new KeyBindOption(key);
                        break;
                    default:
                        // The enum settings.
                        option = new ChoiceOption(entry);
                        break;
                }
                ModSettingsManager.AddOption(option, guid, name);
            }
        }

        /// <summary>
        /// The unranged overload leaves AcceptableValues null. It suits the settings that become a
        /// checkbox, colour, key binding or choice list.
        /// </summary>
        private ConfigEntry<T> Bind<T>(string section, string key, T value, string description) =>
            Add(_file.Bind(section, key, value, new ConfigDescription(description)));

        /// <summary>
        /// T must be IComparable so the range can clamp values. Min and max also become the slider
        /// ends, e.g. Zoom runs from 0.25 to 5.
        /// </summary>
        private ConfigEntry<T> Bind<T>(string section, string key, T value, string description, T min, T max)
            where T : IComparable =>
            Add(_file.Bind(section, key, value, new ConfigDescription(description, new AcceptableValueRange<T>(min, max))));

        /// <summary>
        /// Returns its argument, so each Bind can record the entry and hand it back in one
        /// expression.
        /// </summary>
        private ConfigEntry<T> Add<T>(ConfigEntry<T> entry)
        {
            _entries.Add(entry);
            return entry;
        }

        // Colours that tell the kinds apart at a glance.
        private static Color KindColor(MapKind kind)
        {
            // Colours are RGBA from 0 to 1, all fully opaque. A kind with no case here gets the
            // light grey (0.8, 0.8, 0.8).
            switch (kind)
            {
                case MapKind.Teleporter: return new Color(1f, 0.3f, 0.3f, 1f);
                case MapKind.Chest: return new Color(1f, 0.85f, 0.35f, 1f);
                case MapKind.GoldChest: return new Color(1f, 0.65f, 0f, 1f);
                case MapKind.CategoryChest: return new Color(0.95f, 0.95f, 0.65f, 1f);
                case MapKind.Barrel: return new Color(0.75f, 0.55f, 0.35f, 1f);
                case MapKind.EquipmentBarrel: return new Color(1f, 0.5f, 0.1f, 1f);
                case MapKind.CommandCube: return new Color(0.6f, 0.8f, 1f, 1f);
                case MapKind.VoidPotential: return new Color(0.8f, 0.4f, 1f, 1f);
                case MapKind.Shrine: return new Color(0.4f, 0.9f, 1f, 1f);
                case MapKind.NewtAltar: return new Color(0.3f, 0.55f, 1f, 1f);
                case MapKind.Drone: return new Color(0.55f, 1f, 0.6f, 1f);
                case MapKind.DroneBroken: return new Color(0.4f, 0.65f, 0.45f, 1f);
                case MapKind.Scrapper: return new Color(0.7f, 0.7f, 0.7f, 1f);
                case MapKind.Printer: return new Color(1f, 0.6f, 0.85f, 1f);
                case MapKind.Multishop: return new Color(0.95f, 0.9f, 0.5f, 1f);
                case MapKind.MultishopTriple: return new Color(0.85f, 1f, 0.4f, 1f);
                case MapKind.Portal: return new Color(0.55f, 0.35f, 1f, 1f);
                case MapKind.Relic: return new Color(0.3f, 1f, 0.85f, 1f);
                case MapKind.GroundItem: return new Color(1f, 1f, 1f, 1f);
                case MapKind.OtherPlayer: return new Color(0.3f, 0.75f, 1f, 1f);
                case MapKind.Minion: return new Color(0.45f, 1f, 0.45f, 1f);
                case MapKind.Enemy: return new Color(1f, 0.25f, 0.2f, 1f);
                case MapKind.EnemyElite: return new Color(1f, 0.45f, 0.75f, 1f);
                case MapKind.EnemyBoss: return new Color(0.8f, 0.05f, 0.05f, 1f);
                default: return new Color(0.8f, 0.8f, 0.8f, 1f);
            }
        }

        // Kind sizes, in pixels before the icon scale.
        private static float KindSize(MapKind kind)
        {
            // Every default here lies inside the 4 to 48 range that Size is bound with, so none of
            // them is clamped.
            switch (kind)
            {
                case MapKind.Teleporter:
                case MapKind.EnemyBoss:
                    return 22f;
                case MapKind.Enemy:
                    return 10f;
                case MapKind.EnemyElite:
                case MapKind.GroundItem:
                    return 12f;
                default:
                    return 16f;
            }
        }
    }
}
