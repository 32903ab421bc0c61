/*
 * Draws a horizontal heading strip: a backdrop, eight direction labels, 24 tick marks and one icon
 * per tracked marker, all under a single root. The constructor builds every element once.
 * CreateIcon and DestroyIcon keep the icon dictionary, keyed by marker Id, in step with the
 * tracker. Refresh takes the camera transform, reapplies config, and positions only what lies
 * within the 90° window around the current heading, hiding the rest. Marker bearing, distance and
 * elevation come precomputed from MapScanner.All.
 */
using System.Collections.Generic;
using OpenMinimap.Tracking;
using OpenMinimap.Util;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace OpenMinimap.UI
{
    /// <summary>
    /// Horizontal heading strip at the top of the screen. Shares marker data with the
    /// minimap but owns its own icon instances. Cardinal labels and ticks make
    /// direction readable at a glance.
    /// </summary>
    public sealed class CompassView
    {
        /// <summary>
        /// Degrees of heading shown across the full strip width; at width 480 that is 480 / 90 ≈
        /// 5.33 px per degree, covering ±45°.
        /// </summary>
        private const float SpanDeg = 90f;
        /// <summary>
        /// Strip height, also used as the square box size of each label.
        /// </summary>
        private const float Height = 30f;

        private readonly GameObject _root;
        private readonly RectTransform _rootRect;
        private readonly CanvasGroup _group;
        private readonly RectTransform _markerContainer;

        private readonly List<Label> _labels = new List<Label>(8);
        private readonly List<RectTransform> _ticks = new List<RectTransform>(24);
        private readonly Dictionary<int, MarkerIcon.Instance> _icons = new Dictionary<int, MarkerIcon.Instance>(256);

        /// <summary>
        /// Names and Angles are parallel arrays: Names[i] is placed at Angles[i] degrees.
        /// </summary>
        private static readonly string[] Names = { "N", "NE", "E", "SE", "S", "SW", "W", "NW" };
        private static readonly float[] Angles = { 0f, 45f, 90f, 135f, 180f, 225f, 270f, 315f };

        private readonly struct Label
        {
            public readonly float Angle;
            public readonly bool Cardinal;
            public readonly RectTransform Rect;
            public Label(float angle, bool cardinal, RectTransform rect) { Angle = angle; Cardinal = cardinal; Rect = rect; }
        }

        public CompassView(Transform parent)
        {
            // One small white sprite, tinted through the backdrop Image color.
            Sprite solid = TextureGen.MakeSprite(TextureGen.SolidAlpha(4));

            _root = new GameObject("OpenMinimap.Compass", typeof(RectTransform), typeof(CanvasGroup));
            _root.layer = 5; // UI
            _rootRect = (RectTransform)_root.transform;
            _rootRect.SetParent(parent, false);
            // Anchored and pivoted at the top-center of the parent, so the negative
            // anchoredPosition y is a downward offset. Refresh overwrites both size and offset
            // from config on every call.
            _rootRect.anchorMin = new Vector2(0.5f, 1f);
            _rootRect.anchorMax = new Vector2(0.5f, 1f);
            _rootRect.pivot = new Vector2(0.5f, 1f);
            _rootRect.sizeDelta = new Vector2(480f, Height);
            _rootRect.anchoredPosition = new Vector2(0f, -24f);
            _group = _root.GetComponent<CanvasGroup>();

            // Backdrop bar gives the strip a defined edge; sits under all bearing visuals.
            var bdGo = new GameObject("Backdrop", typeof(RectTransform), typeof(Image)) { layer = 5 };
            var bdRect = (RectTransform)bdGo.transform;
            bdRect.SetParent(_rootRect, false);
            bdRect.anchorMin = Vector2.zero;
            bdRect.anchorMax = Vector2.one;
            bdRect.offsetMin = Vector2.zero;
            bdRect.offsetMax = Vector2.zero;
            var bdImg = bdGo.GetComponent<Image>();
            bdImg.sprite = solid;
            bdImg.color = new Color(0.04f, 0.05f, 0.08f, 0.55f);
            bdImg.raycastTarget = false;

            for (int i = 0; i < Names.Length; i++)
            {
                // N, E, S and W (every other entry) are cardinal. They alone show when
                // intercardinals are off, and they get the larger bold style.
                _labels.Add(MakeLabel(Names[i], Angles[i], cardinal: i % 2 == 0));
            }
            // 24 ticks at 15° spacing cover the full 360°; Refresh maps tick i to angle i * 15.
            for (int i = 0; i < 24; i++)
            {
                _ticks.Add(MakeTick());
            }

            // Created after the labels and ticks, so as a later sibling its icons draw on top of
            // them. The container is zero-sized and centered, so icon x positions are measured
            // from the strip center.
            var cGo = new GameObject("Markers", typeof(RectTransform)) { layer = 5 };
            _markerContainer = (RectTransform)cGo.transform;
            _markerContainer.SetParent(_rootRect, false);
            _markerContainer.anchorMin = new Vector2(0.5f, 0.5f);
            _markerContainer.anchorMax = new Vector2(0.5f, 0.5f);
            _markerContainer.pivot = new Vector2(0.5f, 0.5f);
            _markerContainer.sizeDelta = Vector2.zero;
        }

        private Label MakeLabel(string text, float angle, bool cardinal)
        {
            var go = new GameObject("cardinal_" + text, typeof(RectTransform)) { layer = 5 };
            var rect = (RectTransform)go.transform;
            rect.SetParent(_rootRect, false);
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(Height, Height);

            var tmp = go.AddComponent<HGTextMeshProUGUI>();
            tmp.text = text;
            tmp.fontSize = cardinal ? 15f : 11f;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.raycastTarget = false;
            tmp.color = cardinal ? new Color(0.95f, 0.85f, 0.7f, 1f) : new Color(0.9f, 0.9f, 0.95f, 0.7f);
            tmp.fontStyle = cardinal ? FontStyles.Bold : FontStyles.Normal;

            return new Label(angle, cardinal, rect);
        }

        private RectTransform MakeTick()
        {
            var go = new GameObject("tick", typeof(RectTransform), typeof(Image)) { layer = 5 };
            var rect = (RectTransform)go.transform;
            rect.SetParent(_rootRect, false);
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(1.5f, 5f);
            var img = go.GetComponent<Image>();
            img.raycastTarget = false;
            img.color = new Color(0.9f, 0.9f, 0.95f, 0.35f);
            return rect;
        }

        public void SetVisible(bool visible)
        {
            // Comparing first avoids a redundant SetActive call when the state already matches.
            if (_root.activeSelf != visible) _root.SetActive(visible);
        }

        public void CreateIcon(TrackedMarker m)
        {
            // A repeated create for the same Id is ignored, so the existing icon is kept.
            if (_icons.ContainsKey(m.Id)) return;
            _icons[m.Id] = MarkerIcon.Create(_markerContainer, m, false, true);
        }

        public void DestroyIcon(TrackedMarker m)
        {
            // An Id with no icon is a no-op.
            if (_icons.TryGetValue(m.Id, out var inst))
            {
                MarkerIcon.Destroy(ref inst);
                _icons.Remove(m.Id);
            }
        }

        public void Refresh(Transform cam)
        {
            // Config is read on every call, so option changes take effect on the next refresh.
            var cfg = Plugin.Config;
            float width = cfg.CompassWidth.Value;
            _rootRect.sizeDelta = new Vector2(width, Height);
            _rootRect.anchoredPosition = new Vector2(0f, -cfg.CompassOffsetY.Value);
            // Opacity is divided by 100, e.g. 80 gives a CanvasGroup alpha of 0.8 for the whole
            // strip.
            _group.alpha = cfg.Opacity.Value / 100f;

            float heading = cam.eulerAngles.y;
            float ppd = width / SpanDeg;    // pixels per degree
            float half = SpanDeg * 0.5f;
            // CompassInvert flips this sign, mirroring every label, tick and marker position left
            // to right.
            float sign = cfg.CompassInvert.Value ? 1f : -1f;
            bool showInter = cfg.CompassIntercardinals.Value;
            bool showTicks = cfg.CompassTicks.Value;

            foreach (var lbl in _labels)
            {
                // Intercardinals show only when the option is on; cardinals are always candidates.
                bool show = lbl.Cardinal || showInter;
                if (show)
                {
                    // DeltaAngle gives heading minus label angle, wrapped to [-180, 180], and the
                    // sign turns it into label angle minus heading. At heading 30° and width 480,
                    // N sits at x = -160, while E (delta 60) falls outside ±45 and is hidden.
                    float delta = sign * Mathf.DeltaAngle(lbl.Angle, heading);
                    show = Mathf.Abs(delta) <= half;
                    if (show) lbl.Rect.anchoredPosition = new Vector2(delta * ppd, 0f);
                }
                if (lbl.Rect.gameObject.activeSelf != show) lbl.Rect.gameObject.SetActive(show);
            }

            for (int i = 0; i < _ticks.Count; i++)
            {
                var t = _ticks[i];
                bool show = showTicks;
                if (show)
                {
                    // Tick angles run 0, 15, … 345.
                    float angle = i * 15f;
                    float delta = sign * Mathf.DeltaAngle(angle, heading);
                    show = Mathf.Abs(delta) <= half;
                    // With height 30 and a 5 px tick, a center at -11.5 puts the tick's bottom at
                    // -14, one pixel above the strip's lower edge.
                    if (show) t.anchoredPosition = new Vector2(delta * ppd, -11.5f);
                }
                if (t.gameObject.activeSelf != show) t.gameObject.SetActive(show);
            }

            bool clamp = cfg.CompassClampMarkers.Value;
            bool boost = cfg.CompassCenterBoost.Value;
            bool distLabels = cfg.CompassDistanceLabels.Value;
            // Clamped icons sit this far in from either end; at width 480 that is x = ±228.
            float inset = 12f;
            // Every tracked marker, so the icon of one the scanner hid (Show is false) is turned off.
            foreach (var m in MapScanner.All)
            {
                // Markers without an icon here, or whose icon object has been destroyed, are
                // skipped.
                if (!_icons.TryGetValue(m.Id, out var inst) || inst.Root == null) continue;
                if (!m.Show)
                {
                    if (inst.Root.activeSelf) inst.Root.SetActive(false);
                    continue;
                }

                // The same sign used for labels is applied, so markers move with the labels when
                // the strip is inverted.
                float delta = sign * m.BearingDelta;
                float x;
                bool clamped = false;
                if (Mathf.Abs(delta) <= half)
                {
                    x = delta * ppd;
                }
                else if (clamp)
                {
                    x = (delta > 0f ? 1f : -1f) * (width * 0.5f - inset);
                    clamped = true;
                }
                else
                {
                    if (inst.Root.activeSelf) inst.Root.SetActive(false);
                    continue;
                }

                // Centrality is 1 at the center and 0 at the edge or beyond, so clamped markers
                // get 0. At delta 22.5 with boost, centrality is 0.5, alpha scale 0.65 and icon
                // scale 0.975.
                float centrality = 1f - Mathf.Clamp01(Mathf.Abs(delta) / half);
                float alphaScale = boost ? Mathf.Lerp(0.3f, 1f, centrality) : 1f;
                float scale = boost ? Mathf.Lerp(0.85f, 1.1f, centrality) : 1f;

                if (!inst.Root.activeSelf) inst.Root.SetActive(true);
                // Rotation is reset so the icon stays upright whatever state the shared icon code
                // left it in.
                inst.Root.transform.localPosition = new Vector3(x, 0f, 0f);
                inst.Root.transform.localRotation = Quaternion.identity;

                var iconRect = inst.Image.rectTransform;
                // Size is the per-kind size times the global icon scale, shrunk to 85% when
                // clamped and scaled by centrality. A kind size of 20 at scale 1, clamped with
                // boost, gives 20 × 0.85 × 0.85 = 14.45.
                float size = cfg.Kinds[m.Kind].Size.Value * cfg.IconScale.Value * (clamped ? 0.85f : 1f) * scale;
                // Writes only on change, avoiding a layout update every frame.
                if (!Mathf.Approximately(iconRect.sizeDelta.x, size)) iconRect.sizeDelta = new Vector2(size, size);
                if (inst.Image.sprite != m.Sprite) inst.Image.sprite = m.Sprite;

                var col = IconLibrary.GetColor(m, cfg.Kinds[m.Kind].Color.Value);
                // Unavailable purchases drop to alpha 0.35 regardless of the configured color.
                // Clamping and centrality then multiply in, e.g. 0.35 × 0.55 × 0.3 ≈ 0.058.
                if (m.Purchase != null && !m.Purchase.available) col.a = 0.35f;
                if (clamped) col.a *= 0.55f;
                col.a *= alphaScale;
                inst.Image.color = col;

                // Compared on the absolute offset, so markers far above and far below both get an
                // arrow.
                bool showArrow = cfg.ElevationArrows.Value && Mathf.Abs(m.YOffset) > cfg.ElevationThreshold.Value;
                if (inst.Elevation.gameObject.activeSelf != showArrow) inst.Elevation.gameObject.SetActive(showArrow);
                if (showArrow)
                {
                    // Above the player the arrow rotates -90°, below it 90°, as on the minimap.
                    inst.ElevationRect.localRotation = Quaternion.Euler(0f, 0f, m.YOffset > 0f ? -90f : 90f);
                    var ec = inst.Elevation.color;
                    float ea = 0.95f * alphaScale;
                    if (!Mathf.Approximately(ec.a, ea)) { ec.a = ea; inst.Elevation.color = ec; }
                }

                // Icons may come without a distance label, hence the null guard.
                if (inst.DistanceText != null)
                {
                    if (inst.DistanceRect.gameObject.activeSelf != distLabels) inst.DistanceRect.gameObject.SetActive(distLabels);
                    if (distLabels)
                    {
                        // Distance is rounded to whole meters, e.g. 12.6 → "13m". The text is
                        // assigned only when it differs.
                        string d = Mathf.RoundToInt(m.Distance) + "m";
                        if (inst.DistanceText.text != d) inst.DistanceText.text = d;
                        var dc = inst.DistanceText.color;
                        float da = 0.6f * alphaScale;
                        if (!Mathf.Approximately(dc.a, da)) { dc.a = da; inst.DistanceText.color = dc; }
                    }
                }
            }
        }
    }
}
