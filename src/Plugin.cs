/*
 * Loads the mod as a BepInEx plugin and connects game events to the minimap code. Awake builds the
 * config wrapper and subscribes four static handlers. HUD display checks attach one
 * MinimapController per HUD object, stage starts notify MapScanner, and deaths and interactions
 * queue a rescan. Start registers the options panel once Config exists, and OnDestroy removes the
 * same four handlers. A console command writes every found purchase and generic interaction to the
 * log.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using OpenMinimap.Config;
using OpenMinimap.Tracking;
using OpenMinimap.UI;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace OpenMinimap
{
    [BepInPlugin(GUID, Name, Version)]
    [BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Name = "OpenMinimap";
        public const string GUID = "OpenMinimap";
        public const string Version = "1.0.0";

        internal static ManualLogSource Log;
        /// <summary>
        /// Hides BaseUnityPlugin.Config; Awake wraps the base file-backed config in MinimapConfig,
        /// so this stays null until Awake has run.
        /// </summary>
        internal static new MinimapConfig Config { get; private set; }

        private void Awake()
        {
            Log = Logger;
            Config = new MinimapConfig(base.Config);

            HUD.shouldHudDisplay += OnShouldHudDisplay;
            Stage.onStageStartGlobal += OnStageStart;
            GlobalEventManager.onCharacterDeathGlobal += OnDeath;
            GlobalEventManager.OnInteractionsGlobal += OnInteraction;

            Log.LogInfo($"{Name} v{Version} loaded.");
        }

        private void Start()
        {
            // Runs after Awake, so the Config it relies on is already built.
            Config.RegisterRiskOfOptions(
                GUID,
                "Minimap (top-right) and optional compass (top-center) HUD using in-game icons. " +
                "Zoom, orientation, opacity and every object category are selectable. Supports all DLC content.",
                Name);
        }

        private void OnDestroy()
        {
            HUD.shouldHudDisplay -= OnShouldHudDisplay;
            Stage.onStageStartGlobal -= OnStageStart;
            GlobalEventManager.onCharacterDeathGlobal -= OnDeath;
            GlobalEventManager.OnInteractionsGlobal -= OnInteraction;
        }

        private static void OnShouldHudDisplay(HUD hud, ref bool shouldDisplay)
        {
            // The GetComponent check keeps it to one controller per HUD object even if this event
            // is raised many times. shouldDisplay is never written, so HUD visibility is left as
            // the game decided.
            if (hud && hud.gameObject.GetComponent<MinimapController>() == null)
            {
                hud.gameObject.AddComponent<MinimapController>();
            }
        }

        private static void OnStageStart(Stage stage)
        {
            MapScanner.OnStageStarted();
        }

        /// <summary>
        /// The report is ignored; any character death just queues a rescan.
        /// </summary>
        private static void OnDeath(DamageReport report)
        {
            MapScanner.QueueEventRescan();
        }

        private static void OnInteraction(Interactor interactor, IInteractable interactable, GameObject gameObject)
        {
            // Interaction details are ignored; every interaction queues a rescan the same way.
            MapScanner.QueueEventRescan();
        }

        [ConCommand(commandName = "openminimap_scan", helpText = "Dumps all interactables (names, tokens, components) to the log for reporting missed objects.")]
        private static void CmdScan(ConCommandArgs args)
        {
            // FindObjectsOfType returns only active objects, so disabled interactables never
            // appear in the dump.
            foreach (var p in UnityEngine.Object.FindObjectsOfType<PurchaseInteraction>())
            {
                if (p)
                {
                    Log.LogInfo($"[scan] purchase '{p.gameObject.name}' context='{p.contextToken}' display='{p.displayNameToken}' " +
                                $"available={p.available} components={Describe(p.gameObject)}");
                }
            }
            foreach (var g in UnityEngine.Object.FindObjectsOfType<GenericInteraction>())
            {
                if (g)
                {
                    Log.LogInfo($"[scan] generic '{g.gameObject.name}' context='{g.contextToken}' components={Describe(g.gameObject)}");
                }
            }
            Log.LogInfo("[scan] done");
        }

        private static string Describe(GameObject go)
        {
            var names = new List<string>(8);
            foreach (var c in go.GetComponents<Component>())
            {
                // The Unity null check skips missing or destroyed components. A chest might print
                // as "[Transform,PurchaseInteraction]".
                if (c) names.Add(c.GetType().Name);
            }
            return "[" + string.Join(",", names) + "]";
        }
    }
}
