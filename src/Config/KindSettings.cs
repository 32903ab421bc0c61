/*
 * Groups an enable flag with icon, color and size entries bound through BepInEx configuration for
 * one marker kind.
 */
using BepInEx.Configuration;
using OpenMinimap.Tracking;
using UnityEngine;

namespace OpenMinimap.Config
{
    // Per-MapKind user settings, resolved from bound ConfigEntries.
    public sealed class KindSettings
    {
        public ConfigEntry<bool> Enabled;
        public ConfigEntry<MapIcon> Icon;
        public ConfigEntry<Color> Color;
        public ConfigEntry<float> Size;
    }
}
