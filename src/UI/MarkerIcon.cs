/*
 * Builds the UI objects for one tracked marker under a given parent: a centred sprite image, an
 * elevation chevron pinned above its top edge that starts hidden, and, on request, charge and
 * distance text labels hung below its bottom edge. Create returns every piece in an Instance, so
 * callers can toggle and update them later without searching the hierarchy. Destroy removes the
 * root object, which takes the chevron and labels with it because they are its children.
 */
using OpenMinimap.Tracking;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace OpenMinimap.UI;

/// <summary>
/// Builds one marker icon: the marker sprite, an optional elevation chevron
/// above it, and optional under labels (teleporter charge percent, comparison
/// distance).
/// </summary>
internal static class MarkerIcon
{
    /// <summary>
    /// Holds references to the created pieces; the charge and distance fields stay null when Create
    /// was called without the matching flag.
    /// </summary>
    public readonly struct Instance
    {
        public readonly GameObject Root;
        public readonly Image Image;
        public readonly Image Elevation;
        public readonly RectTransform ElevationRect;
        public readonly RectTransform ChargeRect;
        public readonly HGTextMeshProUGUI ChargeText;
        public readonly RectTransform DistanceRect;
        public readonly HGTextMeshProUGUI DistanceText;

        public Instance(GameObject root, Image image,
            Image elevation, RectTransform elevationRect,
            RectTransform chargeRect, HGTextMeshProUGUI chargeText,
            RectTransform distanceRect, HGTextMeshProUGUI distanceText)
        {
            Root = root;
            Image = image;
            Elevation = elevation;
            ElevationRect = elevationRect;
            ChargeRect = chargeRect;
            ChargeText = chargeText;
            DistanceRect = distanceRect;
            DistanceText = distanceText;
        }
    }

    public static Instance Create(RectTransform parent, TrackedMarker m,
        bool withChargeLabel = false, bool withDistanceLabel = false)
    {
        // Layer 5 is Unity's built-in UI layer; the name combines "icon_" with the marker kind.
        var go = new GameObject("icon_" + m.Kind, typeof(RectTransform), typeof(Image))
        {
            layer = 5
        };
        var rt = (RectTransform)go.transform;
        // Passing false keeps the local layout values instead of preserving world position, so the
        // anchors and offsets below are relative to the parent.
        rt.SetParent(parent, false);
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);

        var img = go.GetComponent<Image>();
        // Icons ignore pointer raycasts so they never block clicks, while maskable lets a parent
        // mask clip them at the view's edge.
        img.raycastTarget = false;
        img.maskable = true;
        img.sprite = m.Sprite;

        // Elevation chevron above the icon, hidden until something is marked up/down.
        var elevGo = new GameObject("elevation", typeof(RectTransform), typeof(Image))
        {
            layer = 5
        };
        var elevRect = (RectTransform)elevGo.transform;
        elevRect.SetParent(rt, false);
        // With a top-centre anchor, a (0, 7) offset and a 9x9 size, the chevron's centre sits 7
        // units above the icon's top edge, so it spans 2.5 to 11.5 units above it.
        elevRect.anchorMin = new Vector2(0.5f, 1f);
        elevRect.anchorMax = new Vector2(0.5f, 1f);
        elevRect.pivot = new Vector2(0.5f, 0.5f);
        elevRect.sizeDelta = new Vector2(9f, 9f);
        elevRect.anchoredPosition = new Vector2(0f, 7f);
        var elev = elevGo.GetComponent<Image>();
        elev.raycastTarget = false;
        elev.sprite = IconLibrary.ElevationChevron;
        elev.color = new Color(1f, 0.95f, 0.55f, 0.95f);
        // Starts inactive; callers activate the chevron and set its sprite direction when the
        // marker needs it.
        elevGo.SetActive(false);

        // Under label: teleporter charge percent.
        RectTransform chargeRect = null;
        HGTextMeshProUGUI chargeText = null;
        if (withChargeLabel)
        {
            var labelGo = new GameObject("charge", typeof(RectTransform))
            {
                layer = 5
            };
            chargeRect = (RectTransform)labelGo.transform;
            chargeRect.SetParent(rt, false);
            // A bottom-centre anchor with a top pivot places the label's top edge 4 units below
            // the icon, so an 80x16 box hangs beneath it.
            chargeRect.anchorMin = new Vector2(0.5f, 0f);
            chargeRect.anchorMax = new Vector2(0.5f, 0f);
            chargeRect.pivot = new Vector2(0.5f, 1f);
            chargeRect.sizeDelta = new Vector2(80f, 16f);
            chargeRect.anchoredPosition = new Vector2(0f, -4f);

            chargeText = labelGo.AddComponent<HGTextMeshProUGUI>();
            chargeText.fontSize = 11f;
            chargeText.alignment = TextAlignmentOptions.Center;
            chargeText.raycastTarget = false;
            chargeText.color = new Color(1f, 1f, 1f, 0.95f);
            chargeText.text = "0%";
            // Inactive with placeholder text until the caller writes a value and shows it.
            labelGo.SetActive(false);
        }

        // Under label: comparison distance, toggled per instance.
        RectTransform distanceRect = null;
        HGTextMeshProUGUI distanceText = null;
        if (withDistanceLabel)
        {
            var labelGo = new GameObject("distance", typeof(RectTransform))
            {
                layer = 5
            };
            distanceRect = (RectTransform)labelGo.transform;
            distanceRect.SetParent(rt, false);
            distanceRect.anchorMin = new Vector2(0.5f, 0f);
            distanceRect.anchorMax = new Vector2(0.5f, 0f);
            distanceRect.pivot = new Vector2(0.5f, 1f);
            distanceRect.sizeDelta = new Vector2(70f, 14f);
            // Uses the same anchor, pivot and offset as the charge label, in a smaller 70x14 box.
            distanceRect.anchoredPosition = new Vector2(0f, -4f);

            distanceText = labelGo.AddComponent<HGTextMeshProUGUI>();
            distanceText.fontSize = 9f;
            distanceText.alignment = TextAlignmentOptions.Center;
            distanceText.raycastTarget = false;
            // Alpha 0.55 draws the distance text dimmer than the charge text at 0.95.
            distanceText.color = new Color(1f, 1f, 1f, 0.55f);
            distanceText.text = "0m";
            labelGo.SetActive(false);
        }

        return new Instance(go, img, elev, elevRect, chargeRect, chargeText, distanceRect, distanceText);
    }

    /// <summary>
    /// The Unity bool check on Root skips a root that is null or already destroyed; Object.Destroy
    /// is deferred until the end of the frame.
    /// </summary>
    public static void Destroy(ref Instance instance)
    {
        if (instance.Root)
        {
            Object.Destroy(instance.Root);
        }
    }
}
