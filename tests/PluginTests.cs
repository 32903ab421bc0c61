/*
 * These xUnit tests start a scripted world with World.Start, pass further command strings such as
 * "frames 1", "key F2" or "option General Display Both" to scene.Run, and use World.Output to get
 * the log of an action. They check the printed log lines, the components on the scene's canvas,
 * whether named UI objects are shown, and the static fields listed in Hooks, which Handler reads
 * by reflection. Each test builds its own scene from its command list.
 */
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using OpenMinimap.UI;
using RoR2;
using RoR2.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Loading, the settings, the toggle key and the console command.
    public class PluginTests
    {
        /// <summary>
        /// Each pair names a non-public static field that Handler reads. The first test expects all
        /// four to hold a value once the plugin has loaded, and all four to be null after the
        /// plugin object is destroyed.
        /// </summary>
        private static readonly (System.Type, string)[] Hooks =
        {
            (typeof(HUD), "shouldHudDisplay"), (typeof(Stage), "onStageStartGlobal"),
            (typeof(GlobalEventManager), "onCharacterDeathGlobal"), (typeof(GlobalEventManager), "OnInteractionsGlobal"),
        };

        /// <summary>
        /// Type.GetField returns null for a name it cannot find. A misspelt entry in Hooks
        /// therefore throws NullReferenceException here instead of failing an assertion.
        /// </summary>
        private static object Handler((System.Type Type, string Name) hook) =>
            hook.Type.GetField(hook.Name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        [Fact]
        public void LoadsHooksOneControllerPerHudAndUnhooksWhenDestroyed()
        {
            Host.Scene scene = null;
            // World.Output returns only the log, so the scene is taken out through the captured
            // variable set inside the lambda.
            string log = World.Output(() => scene = World.Start("frames 5"));

            Assert.Contains("[Info   : OpenMinimap] OpenMinimap v1.0.0 loaded.", log);
            Assert.Single(scene.Canvas.GetComponents<MinimapController>());
            Assert.All(Hooks, hook => Assert.NotNull(Handler(hook)));

            // Destroying the instance registered under "OpenMinimap" in Chainloader.PluginInfos
            // must clear every hook. A HUD made afterwards must get no MinimapController even
            // after two more frames.
            Object.Destroy(Chainloader.PluginInfos["OpenMinimap"].Instance);
            Assert.All(Hooks, hook => Assert.Null(Handler(hook)));
            var hud = new GameObject("LaterHud", typeof(RectTransform), typeof(Canvas)).AddComponent<HUD>();
            scene.Run("frames 2");
            Assert.Null(hud.GetComponent<MinimapController>());
        }

        [Fact]
        public void ToggleKeyHidesAndShowsBothViewsAndAnUnboundKeyNeverToggles()
        {
            // Each "key" step is followed by "frames 1" so the press falls in a frame. The first
            // F2 must hide both views and the second must show them again.
            var scene = World.Start("option General Display Both", "stage", "player 0 0 0 0", "frames 1", "key F2", "frames 1");
            Assert.False(scene.Shown("OpenMinimap.Minimap"));
            Assert.False(scene.Shown("OpenMinimap.Compass"));

            scene.Run("key F2", "frames 1");
            Assert.True(scene.Shown("OpenMinimap.Minimap"));
            Assert.True(scene.Shown("OpenMinimap.Compass"));

            // Once the toggle key is set to None, a press of None must not hide the minimap.
            scene.Run("option General ToggleKey None", "key None", "frames 1");
            Assert.True(scene.Shown("OpenMinimap.Minimap"));
        }

        [Fact]
        public void DisplayModeAndKindSettingsChooseWhatIsDrawn()
        {
            // The chest sits 10 units ahead of the player at the origin and the shrine 10 units
            // behind. With the default settings only the minimap is expected to show.
            var scene = World.Start("stage", "player 0 0 0 0", "spawn chest 0 0 10 PurchaseInteraction,ChestBehavior",
                "spawn shrine 0 0 -10 PurchaseInteraction,ShrineBehavior", "frames 1");
            Assert.True(scene.Shown("OpenMinimap.Minimap"));
            Assert.False(scene.Shown("OpenMinimap.Compass"));

            scene.Run("option General Display Compass", "option Kind.Chest Enabled false", "frames 1");
            Assert.False(scene.Shown("OpenMinimap.Minimap"));
            Assert.True(scene.Shown("OpenMinimap.Compass"));
            // World.Strip and World.Map are name prefixes passed to scene.Shown. They separate an
            // icon in the compass strip from the same icon on the map.
            Assert.False(scene.Shown(World.Strip + "icon_Chest"));
            Assert.True(scene.Shown(World.Strip + "icon_Shrine"));

            // The chest kind stays disabled from the earlier step, so the chest icon must be
            // missing from the map as well. MapSize 400 must give the map a sizeDelta of 400 by
            // 400.
            scene.Run("option Minimap MapSize 400", "option General Display Minimap", "frames 1");
            Assert.Equal(new Vector2(400f, 400f), ((RectTransform)scene.Find("OpenMinimap.Minimap")).sizeDelta);
            Assert.False(scene.Shown(World.Map + "icon_Chest"));
        }

        [Fact]
        public void RiskOfOptionsGetsOneOptionPerSettingAndThePluginRunsWithoutIt()
        {
            string log = World.Output(() => World.Start("frames 1"));
            var options = log.Split('\n').Where(l => l.StartsWith("[RiskOfOptions] OpenMinimap: ")).ToList();
            // The first printed line is expected to be the mod description, ahead of every option.
            Assert.Contains("Minimap (top-right) and optional compass (top-center)", options[0]);
            int kinds = System.Enum.GetValues(typeof(OpenMinimap.Tracking.MapKind)).Length;
            // The count is one description line, 27 fixed settings and four options for each
            // MapKind value. With 10 kinds, for example, that makes 1 + 27 + 40 = 68, so adding a
            // setting or a kind changes the expected count.
            Assert.Equal(1 + 27 + 4 * kinds, options.Count);
            // The slider prints its range as " [min, max]", so this line pins MapSize to the range
            // 120 to 600.
            Assert.Contains("[RiskOfOptions] OpenMinimap: intslider Minimap.MapSize [120, 600]", log);
            Assert.Contains("[RiskOfOptions] OpenMinimap: keybind General.ToggleKey", log);

            Host.Scene scene = null;
            // After starting with false, no RiskOfOptions line may appear and the loader may hold
            // no entry for its GUID. The map must still show the chest.
            log = World.Output(() => scene = World.Start(false, "stage", "player 0 0 0 0",
                "spawn chest 0 0 10 PurchaseInteraction,ChestBehavior", "frames 2"));
            Assert.DoesNotContain("RiskOfOptions", log);
            Assert.False(Chainloader.PluginInfos.ContainsKey("com.rune580.riskofoptions"));
            Assert.True(scene.Shown(World.Map + "icon_Chest"));
        }

        [Fact]
        public void ScanCommandLogsEveryActivePurchaseAndGenericInteraction()
        {
            // The "hidden" object is deactivated before the scan and must not appear in the log.
            // The chest is still listed although it is set to available=false.
            var scene = World.Start("stage", "spawn chest 0 0 10 PurchaseInteraction,ChestBehavior contextToken=CHEST1 displayNameToken=CHEST1_NAME available=false",
                "spawn lever 5 0 0 GenericInteraction contextToken=LEVER", "spawn hidden 0 0 0 PurchaseInteraction");
            scene.Objects["hidden"].SetActive(false);

            // The trimmed log is split on Environment.NewLine and must equal exactly these three
            // lines, in spawn order, with Transform first in each component list.
            string log = World.Output(() => scene.Run("console openminimap_scan"));
            Assert.Equal(new[]
            {
                "[Info   : OpenMinimap] [scan] purchase 'chest' context='CHEST1' display='CHEST1_NAME' available=False components=[Transform,PurchaseInteraction,ChestBehavior]",
                "[Info   : OpenMinimap] [scan] generic 'lever' context='LEVER' components=[Transform,GenericInteraction]",
                "[Info   : OpenMinimap] [scan] done",
            }, log.TrimEnd().Split(System.Environment.NewLine));
        }
    }
}
