/*
 * Loads small scenes and reads back the icons, the rotations and the texts drawn on the minimap
 * and the compass strip, checking them against positions worked out from player yaw, zoom and
 * bearing. Tests cover the icon sprite and colour, the minimap in rotating and north-up modes with
 * edge clamping and the teleporter ring, and the compass labels, marker placement, inversion and
 * hiding.
 */
using OpenMinimap;
using OpenMinimap.Tracking;
using RoR2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // The icons, the minimap and the compass.
    public class ViewTests
    {
        /// <summary>
        /// Compares only x and y, to three decimals; z is ignored.
        /// </summary>
        private static void Near(float x, float y, Vector3 actual)
        {
            Assert.Equal(x, actual.x, 3);
            Assert.Equal(y, actual.y, 3);
        }

        /// <summary>
        /// Unity returns the z Euler angle in degrees within 0 to 360, which is why headings are
        /// compared with Mathf.DeltaAngle.
        /// </summary>
        private static float Z(Transform t) => t.localRotation.eulerAngles.z;

        [Fact]
        public void IconsTakeTheirKindsIconChoiceAndTheirTintOrKindColour()
        {
            // Pickup index 1 carries a base colour, and Terminal uses it through pickupIndex=1.
            PickupCatalog.SetEntries(new[] { new PickupDef(), new PickupDef { baseColor = new Color(0.2f, 0.4f, 0.6f, 1f) } });
            var scene = World.Start("stage", "player 0 0 0 0",
                "spawn Chest1 0 0 10 PurchaseInteraction,ChestBehavior",
                "spawn CategoryChestDamage 0 0 -10 PurchaseInteraction,ChestBehavior",
                "spawn Terminal 10 0 0 PurchaseInteraction,ShopTerminalBehavior pickupIndex=1", "frames 1");
            Image Icon(string kind) => scene.Find(World.Map + "icon_" + kind).GetComponent<Image>();

            Assert.Equal("Textures/MiscIcons/texLootIconOutlined", Icon("Chest").sprite.name);
            // A new icon choice reaches both the minimap and the strip as the sprite ResolveSprite
            // gives for that choice.
            scene.Run("option Kind.Chest Icon HexAlpha", "frames 1");
            var hex = IconLibrary.ResolveSprite(World.Marker("Chest1"), MapIcon.HexAlpha);
            Assert.Same(hex, Icon("Chest").sprite);
            Assert.Same(hex, scene.Find(World.Strip + "icon_Chest").GetComponent<Image>().sprite);
            Assert.NotSame(hex, IconLibrary.ResolveSprite(World.Marker("Chest1"), MapIcon.TriangleAlpha));

            // An untinted chest takes its kind colour from the config; the other two icons take
            // their tints.
            Assert.Equal(Plugin.Config.Kinds[MapKind.Chest].Color.Value, Icon("Chest").color);
            Assert.Equal(new Color32(255, 64, 64, 255), (Color32)Icon("CategoryChest").color);
            // The round trip through Color32 matches the tint's 8-bit precision.
            Assert.Equal((Color)(Color32)new Color(0.2f, 0.4f, 0.6f, 1f), Icon("Multishop").color);
        }

        [Fact]
        public void MinimapPlacesIconsByZoomAndHeadingInBothOrientations()
        {
            // The chest stands 20 m up, the shrine 200 m south, and the charging teleporter 20 m
            // north with radius 10.
            var scene = World.Start("stage MAP_TOKEN", "player 0 0 0 90",
                "spawn east 10 20 0 PurchaseInteraction,ChestBehavior",
                "spawn far 0 0 -200 PurchaseInteraction,ShrineBehavior",
                "spawn tp 0 0 20 TeleporterInteraction,HoldoutZoneController holdoutZoneController=tp currentRadius=10 isCharging=true chargeFraction=0.456",
                "frames 1");
            var container = scene.Find("OpenMinimap.Minimap/Mask/Container");
            var cone = scene.Find(World.Map + "ViewCone");
            var arrow = scene.Find("OpenMinimap.Minimap/PlayerArrow");
            Vector3 Screen(string kind) => container.localRotation * scene.Find(World.Map + "icon_" + kind).localPosition;

            // Rotating with the camera at yaw 90: east is up, south is right; 1.5 px a metre.
            Near(0f, 15f, Screen("Chest"));
            Near(130f, 0f, Screen("Shrine"));
            Assert.Equal(13.6f, ((RectTransform)scene.Find(World.Map + "icon_Shrine")).sizeDelta.x, 3);
            // The view cone and the player arrow agree on heading, offset by 90 degrees.
            Assert.Equal(0f, Mathf.DeltaAngle(Z(container) + Z(cone), Z(arrow) + 90f), 3);
            Assert.Equal(270f, Z(scene.Find(World.Map + "icon_Chest/elevation")), 3);
            Near(-118f, 0f, scene.Find("OpenMinimap.Minimap/NorthMarker").localPosition);
            // TP 20m is the distance from the player to the teleporter.
            Assert.Equal("MAP_TOKEN  ·  TP 20m", scene.Find("OpenMinimap.Minimap/StageInfo").GetComponent<TextMeshProUGUI>().text);
            // A charge of 0.456 reads as 46%.
            Assert.Equal("46%", scene.Find(World.Map + "icon_Teleporter/charge").GetComponent<TextMeshProUGUI>().text);
            // A 10 m radius is a 20 m diameter, which is 30 px at 1.5 px a metre.
            Assert.Equal(new Vector2(30f, 30f), ((RectTransform)scene.Find(World.Map + "charge_radius")).sizeDelta);
            Assert.Equal(new Vector2(75f, 75f), ((RectTransform)scene.Find(World.Map + "distance_ring_0")).sizeDelta);
            Assert.False(scene.Shown(World.Map + "distance_ring_3"));

            scene.Run("option Minimap Orientation NorthUp", "player 0 0 0 45", "frames 1");
            Near(15f, 0f, Screen("Chest"));
            Near(0f, -130f, Screen("Shrine"));
            Assert.Equal(0f, Mathf.DeltaAngle(Z(container) + Z(cone), Z(arrow) + 90f), 3);
            // North-up at yaw 45 leaves the map still and turns the cone to 315, which is -45.
            Assert.Equal(315f, Z(cone), 3);

            scene.Run("option Minimap ClampToEdge false", "frames 1");
            // Without clamping, the shrine at 300 px is past the rim and hidden.
            Assert.False(scene.Shown(World.Map + "icon_Shrine"));
            Assert.True(scene.Shown(World.Map + "icon_Chest"));

            // The teleporter's charge ring goes with its icon: past the rim, then with its kind off.
            scene.Run("player 0 0 200 45", "frames 1");
            Assert.False(scene.Shown(World.Map + "icon_Teleporter"));
            Assert.False(scene.Shown(World.Map + "charge_radius"));
            scene.Run("player 0 0 0 45", "frames 1");
            Assert.True(scene.Shown(World.Map + "charge_radius"));
            scene.Run("option Kind.Teleporter Enabled false", "frames 1");
            Assert.False(scene.Shown(World.Map + "charge_radius"));
        }

        [Fact]
        public void CompassPlacesLabelsAndMarkersByBearing()
        {
            // At yaw 30, the chest at bearing 60 is 30 degrees right and north is 30 degrees left,
            // about 5.33 px a degree; the shrine behind is clamped to 228.
            var scene = World.Start("option General Display Compass", "stage", "player 0 0 0 30",
                "spawn right 8.660254 0 5 PurchaseInteraction,ChestBehavior",
                "spawn behind 0 0 -10 PurchaseInteraction,ShrineBehavior", "frames 1");
            float X(string path) => scene.Find("OpenMinimap.Compass/" + path).localPosition.x;

            Assert.Equal(-160f, X("cardinal_N"), 3);
            Assert.Equal(-160f, X("tick"), 3);
            Assert.Equal(160f, X("Markers/icon_Chest"), 3);
            Assert.Equal(228f, X("Markers/icon_Shrine"), 3);
            Assert.Equal("10m", scene.Find(World.Strip + "icon_Chest/distance").GetComponent<TextMeshProUGUI>().text);
            // Centre boost: 30 of 45 degrees off centre draws at 0.933 of the kind's size.
            Assert.Equal(16f * 0.93333f, ((RectTransform)scene.Find(World.Strip + "icon_Chest")).sizeDelta.x, 3);

            // Inverting mirrors every x.
            scene.Run("option Compass CompassInvert true", "frames 1");
            Assert.Equal(160f, X("cardinal_N"), 3);
            Assert.Equal(-160f, X("Markers/icon_Chest"), 3);
            Assert.Equal(-228f, X("Markers/icon_Shrine"), 3);

            // With clamping off, the shrine 90 degrees right of heading east falls off the strip
            // and is hidden; the NE label is hidden because intercardinals are off.
            scene.Run("option Compass CompassInvert false", "option Compass CompassIntercardinals false",
                "option Compass CompassClampMarkers false", "player 0 0 0 90", "frames 1");
            Assert.True(scene.Shown("OpenMinimap.Compass/cardinal_E"));
            Assert.Equal(0f, X("cardinal_E"), 3);
            Assert.False(scene.Shown("OpenMinimap.Compass/cardinal_NE"));
            Assert.False(scene.Shown(World.Strip + "icon_Shrine"));
        }
    }
}
