// Stand-in for the game's own code: the components and data the plugin reads, as plain state, and
// the events, console and resource loader it hooks into. The host raises the events and sets the state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace RoR2
{
    public interface IInteractable
    {
    }

    public class Interactor : MonoBehaviour
    {
    }

    public class PurchaseInteraction : MonoBehaviour, IInteractable
    {
        public string contextToken;
        public string displayNameToken;
        public bool available = true;
        public bool isGoldShrine;
    }

    public class GenericInteraction : MonoBehaviour, IInteractable
    {
        public string contextToken;
    }

    public class BarrelInteraction : MonoBehaviour, IInteractable
    {
        public bool Networkopened;
    }

    public class HoldoutZoneController : MonoBehaviour
    {
        public float currentRadius;
    }

    public class TeleporterInteraction : MonoBehaviour, IInteractable
    {
        public HoldoutZoneController holdoutZoneController;
        public bool isCharging;
        public bool isCharged;
        public float chargeFraction;
    }

    public class GenericPickupController : MonoBehaviour, IInteractable
    {
        public PickupIndex pickupIndex = PickupIndex.none;
    }

    public readonly struct PickupIndex : IEquatable<PickupIndex>
    {
        public static readonly PickupIndex none = new PickupIndex(-1);

        public PickupIndex(int value) => this.value = value;

        public readonly int value;
        public bool isValid => value >= 0;

        public static bool operator ==(PickupIndex a, PickupIndex b) => a.value == b.value;
        public static bool operator !=(PickupIndex a, PickupIndex b) => a.value != b.value;
        public bool Equals(PickupIndex other) => value == other.value;
        public override bool Equals(object obj) => obj is PickupIndex other && Equals(other);
        public override int GetHashCode() => value;
    }

    public class PickupDef
    {
        public Color baseColor;
    }

    public static class PickupCatalog
    {
        private static PickupDef[] _entries = new PickupDef[0];

        // The host registers the defs, each at its index.
        public static void SetEntries(PickupDef[] pickupDefs) => _entries = pickupDefs;

        [Obsolete("Kept for older callers.")]
        public static PickupDef GetPickupDef(PickupIndex pickupIndex) =>
            pickupIndex.value >= 0 && pickupIndex.value < _entries.Length ? _entries[pickupIndex.value] : null;
    }

    public enum TeamIndex
    {
        None = -1,
        Neutral,
        Player,
        Monster,
        Lunar,
        Void
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public class CharacterBody : MonoBehaviour
    {
        public bool isPlayerControlled;
        public bool isBoss;
        public bool isElite;
        public CharacterMaster master;
    }

    public class CharacterMaster : MonoBehaviour
    {
    }

    public class MinionOwnership : MonoBehaviour
    {
        public CharacterMaster ownerMaster;
    }

    public class DamageReport
    {
        public CharacterBody victimBody;
    }

    public class ChestBehavior : MonoBehaviour
    {
    }

    public class OptionChestBehavior : MonoBehaviour
    {
    }

    public class ShrineBehavior : MonoBehaviour
    {
    }

    public class HalcyoniteShrineInteractable : MonoBehaviour
    {
    }

    public class ShrineRebirthController : MonoBehaviour
    {
    }

    public class GeodeController : MonoBehaviour
    {
    }

    public class PortalStatueBehavior : MonoBehaviour
    {
        public enum PortalType
        {
            Shop,
            Goldshores,
            MS
        }

        public PortalType portalType;
    }

    public class SummonMasterBehavior : MonoBehaviour
    {
    }

    public class ScrapperController : MonoBehaviour
    {
    }

    public class MultiShopController : MonoBehaviour
    {
    }

    public class ShopTerminalBehavior : MonoBehaviour
    {
        // What the terminal offers, which the plugin finds by probing for PickupIndex members.
        public PickupIndex pickupIndex = PickupIndex.none;
    }

    public class CameraRigController : MonoBehaviour
    {
        public Camera sceneCam;
        public CharacterBody targetBody;
    }

    public class SceneDef : UnityEngine.Object
    {
        public string nameToken;
    }

    public class SceneInfo : MonoBehaviour
    {
        public static SceneInfo instance { get; private set; }

        public SceneDef sceneDef;

        private void Awake() => instance = this;
    }

    // Raises onStageStartGlobal when it starts.
    public class Stage : MonoBehaviour
    {
        public static event Action<Stage> onStageStartGlobal;

        private void Start() => onStageStartGlobal?.Invoke(this);
    }

    public static class GlobalEventManager
    {
        public static event Action<DamageReport> onCharacterDeathGlobal;
        public static event Action<Interactor, IInteractable, GameObject> OnInteractionsGlobal;

        public static void OnCharacterDeath(DamageReport damageReport) => onCharacterDeathGlobal?.Invoke(damageReport);

        public static void OnInteraction(Interactor interactor, IInteractable interactable, GameObject interactableObject) =>
            OnInteractionsGlobal?.Invoke(interactor, interactable, interactableObject);
    }

    // No language files are loaded, so every token reads as itself.
    public static class Language
    {
        public static string GetString(string token) => token;
    }

    // The game's art is not here: every path gives a blank placeholder sprite named after it.
    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            var texture = new Texture2D(1, 1, TextureFormat.RGBA32, false, false);
            var sprite = Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
            sprite.name = path;
            return sprite as T;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ConCommandAttribute : Attribute
    {
        public string commandName;
        public string helpText;
    }

    public struct ConCommandArgs
    {
        public string commandName;
        public List<string> userArgs;
    }

    public static class Console
    {
        // Runs the static [ConCommand] method, private ones too, that the line's first word names,
        // from any loaded assembly built against the game.
        public static void Submit(string line)
        {
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            string game = typeof(Console).Assembly.GetName().Name;
            var command = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == game))
                .SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .FirstOrDefault(m => m.GetCustomAttribute<ConCommandAttribute>()?.commandName == words[0]);
            if (command == null)
            {
                System.Console.WriteLine($"Command \"{words[0]}\" not found.");
                return;
            }
            var args = new ConCommandArgs { commandName = words[0], userArgs = words.Skip(1).ToList() };
            command.Invoke(null, new object[] { args });
        }
    }
}

namespace RoR2.UI
{
    public class HGTextMeshProUGUI : TMPro.TextMeshProUGUI
    {
    }

    // Asks shouldHudDisplay each frame, as the game's HUD does.
    public class HUD : MonoBehaviour
    {
        public delegate void ShouldHudDisplayDelegate(HUD hud, ref bool shouldDisplay);

        public static event ShouldHudDisplayDelegate shouldHudDisplay;

        public GameObject mainUIPanel;
        public CameraRigController cameraRigController;

        private void Update()
        {
            bool shouldDisplay = true;
            // Handlers can set shouldDisplay, but this stub drops the result, so nothing is shown
            // or hidden. The game's HUD uses the answer to show or hide its main display.
            shouldHudDisplay?.Invoke(this, ref shouldDisplay);
        }
    }
}
