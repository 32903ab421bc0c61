// Stand-in for the Risk Of Options settings mod: its plugin entry, so the loader lists it, and the
// calls a mod's settings page is built with. The page is not drawn; each option added prints the
// line the page would list for it.
using BepInEx;
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions
{
    [BepInPlugin("com.rune580.riskofoptions", "RiskOfOptions", "2.8.0")]
    public sealed class RiskOfOptionsPlugin : BaseUnityPlugin
    {
    }

    public static class ModSettingsManager
    {
        public static void SetModDescription(string description, string modGuid, string modName) =>
            System.Console.WriteLine($"[RiskOfOptions] {modName}: {description}");

        /// <summary>
        /// modGuid is ignored here, while Risk Of Options files the option under that GUID. The
        /// printed line shows only modName.
        /// </summary>
        public static void AddOption(BaseOption option, string modGuid, string modName) =>
            System.Console.WriteLine($"[RiskOfOptions] {modName}: {option.Kind} " +
                                     $"{option.Entry.Definition.Section}.{option.Entry.Definition.Key}{option.Range}");
    }
}

namespace RiskOfOptions.OptionConfigs
{
    public class SliderConfig
    {
        public float min = 0f;
        public float max = 100f;
    }

    public class IntSliderConfig
    {
        public int min = 0;
        public int max = 100;
    }
}

namespace RiskOfOptions.Options
{
    public abstract class BaseOption
    {
        protected BaseOption(string kind, ConfigEntryBase entry, string range = "")
        {
            Kind = kind;
            Entry = entry;
            Range = range;
        }

        internal string Kind { get; }
        internal ConfigEntryBase Entry { get; }
        internal string Range { get; }
    }

    public sealed class CheckBoxOption : BaseOption
    {
        public CheckBoxOption(ConfigEntry<bool> configEntry) : base("checkbox", configEntry)
        {
        }
    }

    public sealed class SliderOption : BaseOption
    {
        public SliderOption(ConfigEntry<float> configEntry, SliderConfig config)
            : base("slider", configEntry, $" [{config.min}, {config.max}]")
        {
        }
    }

    public sealed class IntSliderOption : BaseOption
    {
        public IntSliderOption(ConfigEntry<int> configEntry, IntSliderConfig config)
            : base("intslider", configEntry, $" [{config.min}, {config.max}]")
        {
        }
    }

    public sealed class ChoiceOption : BaseOption
    {
        public ChoiceOption(ConfigEntryBase configEntry) : base("choice", configEntry)
        {
        }
    }

    public sealed class ColorOption : BaseOption
    {
        public ColorOption(ConfigEntry<Color> configEntry) : base("color", configEntry)
        {
        }
    }

    public sealed class KeyBindOption : BaseOption
    {
        public KeyBindOption(ConfigEntry<KeyboardShortcut> configEntry) : base("keybind", configEntry)
        {
        }
    }
}
