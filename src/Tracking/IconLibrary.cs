using System.Collections.Generic;
using OpenMinimap.Util;
using RoR2;
using UnityEngine;

namespace OpenMinimap.Tracking
{
    // Sprites and colours for markers. The views ask for them every frame, so every sprite is made
    // or loaded once and cached.
    public static class IconLibrary
    {
        private static readonly Dictionary<string, Sprite> Loaded = new Dictionary<string, Sprite>(32);
        private static readonly Dictionary<MapIcon, Sprite> Shapes = new Dictionary<MapIcon, Sprite>(4);

        /// <summary>
        /// The game's left-pointing options arrow; the views turn it to point up or down.
        /// </summary>
        public static Sprite ElevationChevron => Load("Textures/MiscIcons/texOptionsArrowLeft");

        // The game's sprite at a resource path, loaded once per path.
        public static Sprite Load(string path)
        {
            if (!Loaded.TryGetValue(path, out var sprite))
            {
                sprite = LegacyResourcesAPI.Load<Sprite>(path);
                Loaded[path] = sprite;
            }
            return sprite;
        }

        public static Sprite ResolveSprite(TrackedMarker marker, MapIcon icon)
        {
            if (icon == MapIcon.InGame) return Load(GameIconPath(marker.Kind));

            // Shapes are white so that Image.color tints them with the kind's colour.
            if (!Shapes.TryGetValue(icon, out var sprite))
            {
                var texture = icon == MapIcon.FilledCircle
                    ? TextureGen.FilledCircle(32, Color.white, new Color(0.15f, 0.15f, 0.15f, 1f), 2f)
                    : icon == MapIcon.TriangleAlpha
                        ? TextureGen.TriangleAlpha(32)
                        : TextureGen.HexAlpha(32);
                sprite = TextureGen.MakeSprite(texture);
                Shapes[icon] = sprite;
            }
            return sprite;
        }

        // Color.clear is the untinted TintColor, which leaves the kind's colour.
        public static Color GetColor(TrackedMarker marker, Color kindColor) =>
            marker.TintColor != Color.clear ? marker.TintColor : kindColor;

        // Clear while idle, so the kind's colour shows until the teleporter charges.
        public static Color GetTeleporterTint(TeleporterInteraction teleporter)
        {
            if (teleporter.isCharged) return new Color(0.45f, 1f, 0.45f, 1f);
            if (teleporter.isCharging) return new Color(1f, 0.35f, 0.3f, 1f);
            return Color.clear;
        }

        private static string GameIconPath(MapKind kind)
        {
            switch (kind)
            {
                case MapKind.Teleporter:
                    return "Textures/MiscIcons/texTeleporterIconOutlined";
                case MapKind.Barrel:
                case MapKind.EquipmentBarrel:
                    return "Textures/MiscIcons/texBarrelIcon";
                case MapKind.Shrine:
                case MapKind.NewtAltar:
                case MapKind.Relic:
                    return "Textures/MiscIcons/texShrineIconOutlined";
                case MapKind.Drone:
                case MapKind.DroneBroken:
                case MapKind.Minion:
                    return "Textures/MiscIcons/texDroneIconOutlined";
                case MapKind.Printer:
                case MapKind.Scrapper:
                case MapKind.GroundItem:
                    return "Textures/MiscIcons/texInventoryIconOutlined";
                case MapKind.Portal:
                case MapKind.Other:
                    return "Textures/MiscIcons/texMysteryIcon";
                case MapKind.OtherPlayer:
                    return "Textures/MiscIcons/texPlayerIcon";
                case MapKind.Enemy:
                case MapKind.EnemyElite:
                case MapKind.EnemyBoss:
                    return "Textures/MiscIcons/texAttackIcon";
                default:
                    return "Textures/MiscIcons/texLootIconOutlined";
            }
        }
    }
}
