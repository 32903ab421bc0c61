/*
 * Drives a scripted world through stage loads, spawns, state changes and timed frames, then checks
 * the markers the scanner keeps in MapScanner.All. Tests cover the kind each object is given, the
 * folding of shop terminals into one marker, the grace period before used purchasables hide, the
 * half-second delay before event rescans, the enemy cap with live kind updates, and the full clear
 * on a stage change. Each test builds its world with World.Start, and scene.Run advances it with
 * frames whose second number acts as elapsed seconds.
 */
using System.Collections.Generic;
using System.Linq;
using OpenMinimap.Tracking;
using RoR2;
using Xunit;

namespace Tests
{
    // The stage scan and the upkeep of its markers.
    public class ScannerTests
    {
        /// <summary>
        /// One object per classification rule. Objects missing from the expected map must get no
        /// marker, because the final comparison fails on any extra entry: ShopCtl, Owner,
        /// MinionMaster, NoItem (no pickupIndex), Npc (player team, neither player controlled nor
        /// owned) and Neutral.
        /// </summary>
        [Fact]
        public void StageScanGivesEachObjectItsKind()
        {
            var scene = World.Start("stage", "player 0 0 0 0",
                "spawn Chest1 0 0 10 PurchaseInteraction,ChestBehavior",
                "spawn GoldChest 10 0 10 PurchaseInteraction,ChestBehavior",
                "spawn CategoryChestHealing 20 0 10 PurchaseInteraction,ChestBehavior",
                "spawn Barrel1 30 0 10 PurchaseInteraction,BarrelInteraction",
                "spawn Barrel2 40 0 10 PurchaseInteraction,BarrelInteraction contextToken=EQUIPMENTBARREL_CONTEXT",
                "spawn OptionChest 50 0 10 PurchaseInteraction,OptionChestBehavior",
                "spawn VoidPotential 60 0 10 PurchaseInteraction,OptionChestBehavior",
                "spawn ChanceShrine 70 0 10 PurchaseInteraction,ShrineBehavior",
                "spawn Halcyon 80 0 10 PurchaseInteraction,HalcyoniteShrineInteractable",
                "spawn Geode 90 0 10 PurchaseInteraction,GeodeController",
                "spawn GoldAltar 100 0 10 PurchaseInteraction isGoldShrine=true",
                "spawn NewtStatue 0 0 20 PurchaseInteraction,PortalStatueBehavior portalType=Shop",
                "spawn Drone1 10 0 20 PurchaseInteraction,SummonMasterBehavior",
                "spawn Turret1Broken 20 0 20 PurchaseInteraction,SummonMasterBehavior",
                "spawn Scrapper 30 0 20 PurchaseInteraction,ScrapperController",
                "spawn Printer 40 0 20 PurchaseInteraction contextToken=DUPLICATOR_CONTEXT",
                "spawn CauldronRed 50 0 20 PurchaseInteraction",
                "spawn Gate 60 0 20 PurchaseInteraction contextToken=PORTAL_SHOP_CONTEXT",
                "spawn Reliquary 70 0 20 PurchaseInteraction",
                "spawn DroneBrokenName 80 0 20 PurchaseInteraction",
                "spawn Mystery 90 0 20 PurchaseInteraction",
                "spawn ShopCtl 0 0 40 MultiShopController",
                "spawn Terminal 0 0 40 PurchaseInteraction,ShopTerminalBehavior",
                "spawn Loose0 100 0 100 PurchaseInteraction,ShopTerminalBehavior",
                "spawn Loose1 103 0 100 PurchaseInteraction,ShopTerminalBehavior",
                "spawn Loose2 106 0 100 PurchaseInteraction,ShopTerminalBehavior",
                "spawn Lever 0 0 60 GenericInteraction",
                "spawn Hex 10 0 60 GenericInteraction",
                "spawn Item 20 0 60 GenericPickupController pickupIndex=3",
                "spawn NoItem 30 0 60 GenericPickupController",
                "spawn Teleporter 40 0 60 TeleporterInteraction",
                "spawn Ally 0 0 80 CharacterBody,TeamComponent teamIndex=Player isPlayerControlled=true",
                "spawn Owner 0 0 0 CharacterMaster",
                "spawn MinionMaster 0 0 0 CharacterMaster,MinionOwnership ownerMaster=Owner",
                "spawn Minion 10 0 80 CharacterBody,TeamComponent teamIndex=Player master=MinionMaster",
                "spawn Npc 20 0 80 CharacterBody,TeamComponent teamIndex=Player",
                "spawn Enemy 30 0 80 CharacterBody,TeamComponent teamIndex=Monster",
                "spawn Elite 40 0 80 CharacterBody,TeamComponent teamIndex=Lunar isElite=true",
                "spawn Boss 50 0 80 CharacterBody,TeamComponent teamIndex=Void isElite=true isBoss=true",
                "spawn Neutral 60 0 80 CharacterBody,TeamComponent teamIndex=Neutral");
            // Parenting Terminal under the MultiShopController object makes it a triple, while
            // keeping its world position at 0 0 40.
            scene.Objects["Terminal"].transform.SetParent(scene.Objects["ShopCtl"].transform, true);
            // One frame is enough for the stage scan to run before anything is checked.
            scene.Run("frames 1");

            // LocalPlayer is expected although no spawn names it, so the object made by the player
            // command is scanned like any other player. Among the loose terminals, Loose1 is 3
            // apart from both others and becomes the triple, while Loose0 and Loose2 are 6 apart
            // and stay plain multishops.
            var expected = new Dictionary<string, MapKind>
            {
                ["Chest1"] = MapKind.Chest, ["GoldChest"] = MapKind.GoldChest, ["CategoryChestHealing"] = MapKind.CategoryChest,
                ["Barrel1"] = MapKind.Barrel, ["Barrel2"] = MapKind.EquipmentBarrel, ["OptionChest"] = MapKind.CommandCube,
                ["VoidPotential"] = MapKind.VoidPotential, ["ChanceShrine"] = MapKind.Shrine, ["Halcyon"] = MapKind.Shrine,
                ["Geode"] = MapKind.Shrine, ["GoldAltar"] = MapKind.Shrine, ["NewtStatue"] = MapKind.NewtAltar,
                ["Drone1"] = MapKind.Drone, ["Turret1Broken"] = MapKind.DroneBroken, ["Scrapper"] = MapKind.Scrapper,
                ["Printer"] = MapKind.Printer, ["CauldronRed"] = MapKind.Printer, ["Gate"] = MapKind.Portal,
                ["Reliquary"] = MapKind.Relic, ["DroneBrokenName"] = MapKind.DroneBroken, ["Mystery"] = MapKind.Other,
                ["Terminal"] = MapKind.MultishopTriple, ["Loose0"] = MapKind.Multishop, ["Loose1"] = MapKind.MultishopTriple,
                ["Loose2"] = MapKind.Multishop, ["Lever"] = MapKind.Other, ["Hex"] = MapKind.Relic,
                ["Item"] = MapKind.GroundItem, ["Teleporter"] = MapKind.Teleporter, ["Ally"] = MapKind.OtherPlayer,
                ["LocalPlayer"] = MapKind.OtherPlayer, ["Minion"] = MapKind.Minion, ["Enemy"] = MapKind.Enemy,
                ["Elite"] = MapKind.EnemyElite, ["Boss"] = MapKind.EnemyBoss,
            };
            // Both sides are ordered by key so that only content is compared; ToDictionary throws
            // on a repeated source name, so each object has at most one marker.
            Assert.Equal(expected.OrderBy(e => e.Key), MapScanner.All.ToDictionary(m => m.Source.name, m => m.Kind).OrderBy(e => e.Key));
        }

        [Fact]
        public void TripleShopMarkerFoldsTerminalsAndFollowsAnAvailableOne()
        {
            // Loose3 is spawned after the first scan, so folding must also happen on a later pass.
            var scene = World.Start("stage",
                "spawn Loose0 100 0 100 PurchaseInteraction,ShopTerminalBehavior",
                "spawn Loose1 103 0 100 PurchaseInteraction,ShopTerminalBehavior",
                "spawn Loose2 106 0 100 PurchaseInteraction,ShopTerminalBehavior",
                "frames 1", "spawn Loose3 103 0 102 PurchaseInteraction,ShopTerminalBehavior", "frames 1 2");
            // Loose3 gives Loose0 and Loose2 a second neighbour: every terminal now folds into the one marker.
            var triple = Assert.Single(MapScanner.All);
            // The variable triple is kept across the next run, so the checks below show that the
            // same marker object is retargeted rather than replaced.
            Assert.Equal(MapKind.MultishopTriple, triple.Kind);

            // Once its source terminal is no longer available, the marker moves to a terminal that
            // still is.
            scene.Run("set Loose1 available=false", "frames 1 2");
            Assert.Equal(MapKind.MultishopTriple, triple.Kind);
            Assert.NotEqual("Loose1", triple.Source.name);
            Assert.True(triple.Purchase.available);
        }

        [Fact]
        public void UsedPurchasablesHideAfterTheirGraceAndComeBack()
        {
            // Display Both turns on the minimap and the compass strip together. The chest and
            // shrine are used by going unavailable and the barrel by opening, and the two frames
            // that follow add up to 0.7 s.
            var scene = World.Start("option General Display Both", "stage", "player 0 0 0 0",
                "spawn chest 0 0 10 PurchaseInteraction,ChestBehavior", "spawn shrine 0 0 20 PurchaseInteraction,ShrineBehavior",
                "spawn barrel 0 0 30 PurchaseInteraction,BarrelInteraction", "frames 1",
                "set chest available=false", "set shrine available=false", "set barrel Networkopened=true", "frames 1 0.1",
                "frames 1 0.6");
            // An icon is on screen only when it shows on the minimap and on the compass alike.
            void Icon(string kind, bool shown)
            {
                Assert.Equal(shown, scene.Shown(World.Map + "icon_" + kind));
                Assert.Equal(shown, scene.Shown(World.Strip + "icon_" + kind));
            }
            Icon("Chest", true);
            // At 0.7 s the opened barrel is already hidden, while the used chest is still drawn.
            Icon("Barrel", false);
            // While it waits out its grace period, the used chest is drawn dimmed to alpha 0.35.
            Assert.Equal(0.35f, scene.Find(World.Map + "icon_Chest").GetComponent<UnityEngine.UI.Image>().color.a);
            scene.Run("frames 1 0.2");
            // At 0.9 s the chest's grace has run out.
            Icon("Chest", false);
            scene.Run("frames 1 9.1");
            // The shrine waits much longer: it is still drawn at 10.0 s and gone by 10.2 s.
            Icon("Shrine", true);
            scene.Run("frames 1 0.2");
            Icon("Shrine", false);

            // Turned east while they were hidden: the chest comes back at its place for that heading.
            scene.Run("player 0 0 0 90", "frames 1", "set chest available=true", "set shrine available=true", "frames 1");
            Icon("Chest", true);
            Icon("Shrine", true);
            // The barrel stays hidden because it is still opened.
            Icon("Barrel", false);
            // Facing yaw 90, the chest due north is 90 degrees to the left, past the strip, so it
            // sits at the left edge value of -228.
            Assert.Equal(-228f, scene.Find(World.Strip + "icon_Chest").localPosition.x, 3);
        }

        [Fact]
        public void EventsRescanAfterHalfASecondAndLostObjectsLoseTheirMarkers()
        {
            // Spawning "later" alone is not picked up; the interact event schedules the rescan.
            var scene = World.Start("stage", "player 0 0 0 0", "spawn chest 0 0 10 PurchaseInteraction,ChestBehavior",
                "spawn enemy 0 0 20 CharacterBody,TeamComponent teamIndex=Monster", "frames 1",
                "spawn later 0 0 30 PurchaseInteraction,ChestBehavior", "interact chest", "frames 1 0.4");
            // At 0.4 s the delay has not yet passed, and at 0.6 s it has.
            Assert.Null(World.Marker("later"));
            scene.Run("frames 1 0.2");
            Assert.NotNull(World.Marker("later"));

            // A killed enemy loses its marker and its icon within the same frame.
            scene.Run("spawn last 0 0 40 PurchaseInteraction,ChestBehavior", "kill enemy", "frames 1");
            Assert.Null(World.Marker("enemy"));
            Assert.Null(scene.Find(World.Map + "icon_Enemy"));
            // "last" appears only after the half-second delay.
            scene.Run("frames 1 0.5");
            Assert.NotNull(World.Marker("last"));

            // A destroyed source loses its marker after one short frame, with no rescan wait.
            scene.Run("destroy chest", "frames 1 0.01");
            Assert.Null(World.Marker("chest"));
        }

        [Fact]
        public void EnemiesFollowTheirBodyUpToTheCapAndTheTeleporterTintFollowsItsState()
        {
            var scene = World.Start("stage", "player 0 0 0 0", "spawn tp 0 0 50 TeleporterInteraction");
            // 205 enemies in a row along x, all at z 20.
            for (int i = 0; i < 205; i++) scene.Run($"spawn e{i} {i} 0 20 CharacterBody,TeamComponent teamIndex=Monster");
            scene.Run("frames 1");
            // Only 200 enemies get markers; the shown code does not check which five are left out.
            Assert.Equal(200, MapScanner.All.Count(m => m.Kind == MapKind.Enemy));
            // While the teleporter is not charging, its tint is clear.
            Assert.Equal(UnityEngine.Color.clear, World.Marker("tp").TintColor);

            // Flags changed after the scan show up after a single 0.01 s frame, so enemy kinds and
            // the teleporter tint follow live state without a rescan.
            scene.Run("set e0 isElite=true", "set e1 isBoss=true", "set tp isCharging=true", "frames 1 0.01");
            Assert.Equal(MapKind.EnemyElite, World.Marker("e0").Kind);
            Assert.Equal(MapKind.EnemyBoss, World.Marker("e1").Kind);
            Assert.Equal(IconLibrary.GetTeleporterTint(scene.Objects["tp"].GetComponent<TeleporterInteraction>()), World.Marker("tp").TintColor);
            Assert.NotEqual(UnityEngine.Color.clear, World.Marker("tp").TintColor);
        }

        [Fact]
        public void NewStageClearsEveryMarker()
        {
            var scene = World.Start("stage", "player 0 0 0 0", "spawn chest 0 0 10 PurchaseInteraction,ChestBehavior", "frames 1");
            var old = World.Marker("chest");
            var removed = new List<TrackedMarker>();
            // MarkerRemoved is static, so the handler is removed in finally, keeping a failed run
            // from leaking it into other tests.
            MapScanner.MarkerRemoved += removed.Add;
            try
            {
                scene.Run("stage NEXT", "frames 1");
            }
            finally
            {
                MapScanner.MarkerRemoved -= removed.Add;
            }
            Assert.Contains(old, removed);
            // Two markers existed before the switch, the chest's and the player's, and both are
            // removed.
            Assert.Equal(2, removed.Count);
            // Any chest marker found after the switch is a new object.
            Assert.NotSame(old, World.Marker("chest"));
        }
    }
}
