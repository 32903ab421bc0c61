/*
 * Builds a minimap HUD widget in code and updates it each frame from config, the camera and the
 * tracked markers. The constructor creates a top-right-anchored root with a CanvasGroup. Under the
 * root it places a backdrop and a shape mask. Inside the mask is a zero-size container that holds
 * the view cone, the distance rings, the marker icons and the teleporter charge rings. The arrow,
 * border, north label and stage strip sit on the root, outside the mask. CreateIcon and
 * DestroyIcon keep two dictionaries keyed by marker Id in step with the tracker. Refresh reads
 * those dictionaries and the scanner's marker lists to size, rotate, place, tint and toggle
 * everything, skipping markers that have no icon.
 */
using OpenMinimap.Config;
using OpenMinimap.Tracking;
using OpenMinimap.Util;
using RoR2;
using RoR2.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace OpenMinimap.UI
{
    /// <summary>The minimap widget. Built entirely at runtime under the given parent. Positions every
    /// tracked marker relative to a rotating/centered container.</summary>
    public sealed class MinimapView
    {
        /// <summary>
        /// Parent of every object this view creates, so deactivating it in SetVisible hides the
        /// whole widget at once.
        /// </summary>
        private readonly GameObject _root;
        private readonly RectTransform _rootRect;
        /// <summary>
        /// Its alpha is set from the Opacity percentage in Refresh, fading all children together;
        /// e.g. 75 gives 0.75.
        /// </summary>
        private readonly CanvasGroup _group;
        /// <summary>
        /// Zero-size and centred, so its local origin is the player's spot on the map. In rotating
        /// mode Refresh turns it by the camera yaw, carrying the rings, cone, icons and charge
        /// rings with it.
        /// </summary>
        private readonly RectTransform _container;
        private readonly RectTransform _playerArrow;
        private readonly Image _backdrop;
        private readonly Image _maskImage;    // the mask itself (stencil), referred to for shape swaps
        private readonly Image _border;       // rim ring (circle) / frame (square)

        private readonly List<RectTransform> _rings = new List<RectTransform>(4);
        private readonly RectTransform _coneRect;   // player view-cone overlay (child of container)
        private readonly RectTransform _northRect;  // "N" compass label (root-level, orientation-aware)
        private readonly RectTransform _stageRect;  // stage/teleporter info strip
        private readonly HGTextMeshProUGUI _stageLabel;
        /// <summary>
        /// Keyed by TrackedMarker.Id; Refresh looks up each scanned marker here and skips any Id
        /// that has no entry.
        /// </summary>
        private readonly Dictionary<int, MarkerIcon.Instance> _icons = new Dictionary<int, MarkerIcon.Instance>(256);
        /// <summary>
        /// Holds entries only for teleporter markers. The ring is a sibling of the icon under the
        /// container, not its child, so it has to be shown and hidden separately.
        /// </summary>
        private readonly Dictionary<int, RectTransform> _chargeRings = new Dictionary<int, RectTransform>(4);

        /// <summary>
        /// Static, so one set of generated sprites is shared by every MinimapView; filled by
        /// EnsureSprites.
        /// </summary>
        private static Sprite _circleSprite;
        private static Sprite _circleRingSprite;
        private static Sprite _squareRingSprite;
        private static Sprite _whiteSprite;

        public MinimapView(Transform parent)
        {
            // Must run before the rest of the constructor, because the backdrop, ring and border
            // images read the static sprites.
            EnsureSprites();

            _root = new GameObject("OpenMinimap.Minimap", typeof(RectTransform), typeof(CanvasGroup));
            _root.layer = 5; // UI
            _rootRect = (RectTransform)_root.transform;
            _rootRect.SetParent(parent, false);
            // Top-right anchor and pivot make anchoredPosition an offset from the parent's
            // top-right corner. The 280 size is only a start value; Refresh replaces it with
            // MapSize every call.
            _rootRect.anchorMin = _rootRect.anchorMax = new Vector2(1f, 1f);
            _rootRect.pivot = new Vector2(1f, 1f);
            _rootRect.sizeDelta = new Vector2(280f, 280f);
            _group = _root.GetComponent<CanvasGroup>();

            // Created first, so it draws beneath everything else. Refresh swaps its sprite to
            // match the mask shape.
            _backdrop = AddStretched(_rootRect, "Backdrop", _whiteSprite, new Color(0.04f, 0.05f, 0.08f, 0.70f));

            // Mask shaping the map to a circle or square.
            var maskRoot = new GameObject("Mask", typeof(RectTransform), typeof(Image), typeof(Mask));
            maskRoot.layer = 5;
            var maskRect = (RectTransform)maskRoot.transform;
            maskRect.SetParent(_rootRect, false);
            Stretch(maskRect);
            _maskImage = maskRoot.GetComponent<Image>();
            _maskImage.raycastTarget = false;
            // The mask image only supplies the stencil shape and is not drawn. Its sprite is left
            // unset here until Refresh assigns the circle or the white square.
            maskRoot.GetComponent<Mask>().showMaskGraphic = false;

            // Everything below is inside the mask and moved as one when rotating with the player.
            var containerGo = new GameObject("Container", typeof(RectTransform));
            containerGo.layer = 5;
            _container = (RectTransform)containerGo.transform;
            _container.SetParent(maskRect, false);
            _container.anchorMin = _container.anchorMax = new Vector2(0.5f, 0.5f);
            _container.pivot = new Vector2(0.5f, 0.5f);
            // With zero size and centre anchors, children's localPosition is measured from the map
            // centre whatever the map size is.
            _container.sizeDelta = Vector2.zero;

            // Player view cone, child of the rotating container.
            var coneGo = new GameObject("ViewCone", typeof(RectTransform), typeof(Image));
            coneGo.layer = 5;
            _coneRect = (RectTransform)coneGo.transform;
            _coneRect.SetParent(_container, false);
            _coneRect.anchorMin = _coneRect.anchorMax = new Vector2(0.5f, 0.5f);
            _coneRect.pivot = new Vector2(0.5f, 0.5f);
            var coneImage = coneGo.GetComponent<Image>();
            // Unlike the shared static sprites, the cone texture is generated anew for each view.
            coneImage.sprite = TextureGen.MakeSprite(TextureGen.ConeAlpha(256));
            coneImage.color = new Color(0.75f, 0.85f, 1f, 0.9f);
            coneImage.raycastTarget = false;

            // Fixed-distance grid rings (1 unit = 1 m).
            for (int i = 0; i < 4; i++)
            {
                var ringGo = new GameObject("distance_ring_" + i, typeof(RectTransform), typeof(Image));
                ringGo.layer = 5;
                var rect = (RectTransform)ringGo.transform;
                rect.SetParent(_container, false);
                rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
                rect.pivot = new Vector2(0.5f, 0.5f);
                var img = ringGo.GetComponent<Image>();
                img.sprite = _circleRingSprite;
                img.color = new Color(1f, 1f, 1f, 0.16f);
                img.raycastTarget = false;
                // Rings start hidden; Refresh turns on only those whose radius fits inside the
                // mask.
                ringGo.SetActive(false);
                _rings.Add(rect);
            }

            // Player arrow sits outside/above the rotating container.
            var arrowGo = new GameObject("PlayerArrow", typeof(RectTransform), typeof(Image));
            arrowGo.layer = 5;
            _playerArrow = (RectTransform)arrowGo.transform;
            // Parented to the root after the mask, so it draws above the masked content and is
            // neither clipped nor turned by the container.
            _playerArrow.SetParent(_rootRect, false);
            _playerArrow.anchorMin = _playerArrow.anchorMax = new Vector2(0.5f, 0.5f);
            _playerArrow.pivot = new Vector2(0.5f, 0.5f);
            _playerArrow.sizeDelta = new Vector2(26f, 26f);
            var arrowImg = arrowGo.GetComponent<Image>();
            // A chevron, rotated to face the camera's horizontal heading.
            // Uses the vanilla texOptionsArrowLeft, which points left (-X).
            arrowImg.raycastTarget = false;
            arrowImg.sprite = IconLibrary.Load("Textures/MiscIcons/texOptionsArrowLeft");
            arrowImg.color = new Color(1f, 1f, 1f, 0.95f);
            // A -90° turn about Z points the left-facing sprite straight up (+Y), the resting pose
            // used in rotating mode.
            _playerArrow.localRotation = Quaternion.Euler(0f, 0f, -90f);

            // Added after the arrow, so the border ring or frame draws over the arrow and the map.
            _border = AddStretched(_rootRect, "Border", _circleRingSprite, new Color(0.85f, 0.85f, 0.9f, 0.8f));

            // North compass "N" (root-level like the arrow, so no mask clips it).
            // Positioned along the mask radius; see Refresh.
            var northGo = new GameObject("NorthMarker", typeof(RectTransform));
            northGo.layer = 5;
            _northRect = (RectTransform)northGo.transform;
            _northRect.SetParent(_rootRect, false);
            _northRect.anchorMin = _northRect.anchorMax = new Vector2(0.5f, 0.5f);
            _northRect.pivot = new Vector2(0.5f, 0.5f);
            _northRect.sizeDelta = new Vector2(24f, 20f);
            var northText = northGo.AddComponent<HGTextMeshProUGUI>();
            northText.text = "N";
            northText.fontSize = 14f;
            northText.fontStyle = FontStyles.Bold;
            northText.alignment = TextAlignmentOptions.Center;
            northText.raycastTarget = false;
            northText.color = new Color(1f, 0.82f, 0.35f, 0.9f);

            // Stage / teleporter info strip below the map, width tracks the map diameter.
            var stageGo = new GameObject("StageInfo", typeof(RectTransform));
            stageGo.layer = 5;
            _stageRect = (RectTransform)stageGo.transform;
            _stageRect.SetParent(_rootRect, false);
            _stageRect.anchorMin = new Vector2(0.5f, 0f);
            _stageRect.anchorMax = new Vector2(0.5f, 0f);
            _stageRect.pivot = new Vector2(0.5f, 1f);
            // Anchored at the root's bottom centre with a top pivot and a -6 offset, so the strip
            // hangs 6 units below the map. Refresh keeps its width equal to MapSize.
            _stageRect.sizeDelta = new Vector2(280f, 26f);
            _stageRect.anchoredPosition = new Vector2(0f, -6f);
            _stageLabel = stageGo.AddComponent<HGTextMeshProUGUI>();
            _stageLabel.fontSize = 11f;
            _stageLabel.alignment = TextAlignmentOptions.Top;
            _stageLabel.raycastTarget = false;
            _stageLabel.color = new Color(0.9f, 0.9f, 0.95f, 0.8f);
        }

        public void SetVisible(bool visible)
        {
            // Only calls SetActive when the state actually changes.
            if (_root.activeSelf != visible) _root.SetActive(visible);
        }

        public void CreateIcon(TrackedMarker m)
        {
            bool isTeleporter = m.Kind == MapKind.Teleporter;
            // Icons are parented to the container, so they move and clip with the map. An existing
            // entry for the same Id is overwritten.
            _icons[m.Id] = MarkerIcon.Create(_container, m, isTeleporter, withDistanceLabel: false);
            // Only teleporter markers get a holdout-zone ring.
            if (isTeleporter) _chargeRings[m.Id] = MakeChargeRing();
        }

        private RectTransform MakeChargeRing()
        {
            var go = new GameObject("charge_radius", typeof(RectTransform), typeof(Image));
            go.layer = 5;
            var rect = (RectTransform)go.transform;
            rect.SetParent(_container, false);
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            // The ring is a circle, so turning it along with the container changes nothing
            // visible, and it needs no counter-rotation.
            rect.localRotation = Quaternion.identity; // deliberately not counter-rotated
            var img = go.GetComponent<Image>();
            img.sprite = _circleRingSprite;
            img.raycastTarget = false;
            // Starts hidden; Refresh decides each frame whether the zone fits on the map.
            go.SetActive(false);
            return rect;
        }

        public void DestroyIcon(TrackedMarker m)
        {
            if (_icons.TryGetValue(m.Id, out var inst))
            {
                // Removing the entries from both dictionaries keeps Refresh from reaching objects
                // that have been destroyed.
                MarkerIcon.Destroy(ref inst);
                _icons.Remove(m.Id);
            }
            if (_chargeRings.TryGetValue(m.Id, out var ring))
            {
                // Unity's bool conversion is false for an already destroyed object, so a ring torn
                // down elsewhere is only removed from the map.
                if (ring) Object.Destroy(ring.gameObject);
                _chargeRings.Remove(m.Id);
            }
        }

        /// <summary>
        /// Applies the current config every call, then sets orientation, overlays, the stage text
        /// and the markers in that order. Expects the camera transform whose yaw drives rotation.
        /// </summary>
        public void Refresh(Transform cam)
        {
            var cfg = Plugin.Config;
            int size = cfg.MapSize.Value;
            _rootRect.sizeDelta = new Vector2(size, size);
            // Anchored top-right, so the offsets are negated to move the map left and down.
            _rootRect.anchoredPosition = new Vector2(-cfg.MapOffsetX.Value, -cfg.MapOffsetY.Value);
            _group.alpha = cfg.Opacity.Value / 100f;

            bool round = cfg.Shape.Value == MapShape.Circle;
            var wantMask = round ? _circleSprite : _whiteSprite;
            // The backdrop takes the mask's sprite too, so a square backdrop never shows past a
            // round mask. The sprites are reassigned only when the shape setting changes.
            if (_maskImage.sprite != wantMask) { _maskImage.sprite = wantMask; _backdrop.sprite = wantMask; }
            var wantBorder = round ? _circleRingSprite : _squareRingSprite;
            if (_border.sprite != wantBorder) _border.sprite = wantBorder;

            // eulerAngles.y is in degrees in the range 0–360.
            float yaw = cam.eulerAngles.y;
            bool rotate = cfg.Orientation.Value == MapOrientation.RotateWithPlayer;
            // A positive Z turn is counter-clockwise, so +yaw brings a direction yaw degrees
            // clockwise from up back to straight up. For example, with yaw 90 a point on +X lands
            // on +Y.
            _container.localRotation = rotate ? Quaternion.Euler(0, 0, yaw) : Quaternion.identity;

            // When the container is fixed, the arrow turns with the camera heading instead.
            if (!rotate)
            {
                float yawRad = yaw * Mathf.Deg2Rad;
                // Converts the heading into a rotation for the left-pointing sprite. At yaw 0,
                // atan2(-1, -0) gives -90, so the sprite points up. At yaw 90, atan2(~0, -1) gives
                // about ±180, so it points right (+X), following the clockwise heading.
                float arrowAngle = Mathf.Atan2(-Mathf.Cos(yawRad), -Mathf.Sin(yawRad)) * Mathf.Rad2Deg;
                _playerArrow.localRotation = Quaternion.Euler(0, 0, arrowAngle);
            }
            else
            {
                // In rotating mode the container already brings the heading to the top, so the
                // arrow stays pointing up.
                _playerArrow.localRotation = Quaternion.Euler(0, 0, -90f);
            }

            float half = size * 0.5f;
            // Keeps icons 10 units inside the edge, with a floor of 10. For example, size 280
            // gives 130, and size 16 gives 10.
            float clampRadius = Mathf.Max(10f, half - 10f);
            float zoom = cfg.Zoom.Value;
            float iconScale = cfg.IconScale.Value;
            bool clamp = cfg.ClampToEdge.Value;
            bool drawElevation = cfg.ElevationArrows.Value;
            float elevThreshold = cfg.ElevationThreshold.Value;

            // Counter-rotate icons in rotating mode so they stay upright while their ring position turns.
            Quaternion iconRot = rotate ? Quaternion.Euler(0, 0, -yaw) : Quaternion.identity;

            // Player view cone (child of the rotating container).
            bool showCone = cfg.ShowViewCone.Value;
            _coneRect.gameObject.SetActive(showCone);
            if (showCone)
            {
                // The cone's diameter is 1.9 times the clamp radius, e.g. 247 for a radius of 130,
                // just inside the mask.
                float coneSize = clampRadius * 1.9f;
                // Writes sizeDelta only when the size really changes, not every frame.
                if (!Mathf.Approximately(_coneRect.sizeDelta.x, coneSize))
                    _coneRect.sizeDelta = new Vector2(coneSize, coneSize);
                // The cone gets -yaw in both modes, so it shows the same heading as the arrow. With a
                // fixed container that is the heading itself; in rotating mode it cancels the
                // container's +yaw, so the cone points up like the arrow.
                _coneRect.localPosition = Vector3.zero;
                _coneRect.localRotation = Quaternion.Euler(0, 0, -yaw);
            }

            // Distance grid rings. Only drawn when their true radius fits inside the mask.
            bool showRings = cfg.ShowDistanceRings.Value;
            // Spacing is floored at 10 and each ring radius is (i+1)·spacing·zoom. With spacing
            // 25, zoom 1.5 and size 280, the radii are 37.5, 75, 112.5 and 150 against a limit of
            // 130·0.98 = 127.4, so three rings show. The >4 test drops rings too small to see.
            float spacing = Mathf.Max(10f, cfg.DistanceRingSpacing.Value);
            for (int i = 0; i < _rings.Count; i++)
            {
                var ring = _rings[i];
                float ringR = (i + 1) * spacing * zoom;
                bool ringVisible = showRings && ringR <= clampRadius * 0.98f && ringR > 4f;
                if (ring.gameObject.activeSelf != ringVisible) ring.gameObject.SetActive(ringVisible);
                if (!ringVisible) continue;
                ring.localPosition = Vector3.zero;
                float d = ringR * 2f;
                if (!Mathf.Approximately(ring.sizeDelta.x, d)) ring.sizeDelta = new Vector2(d, d);
            }

            // North marker sits on the mask rim (inside it); rotating mode turns it with the camera
            // so it keeps pointing true north.
            bool showNorth = cfg.ShowNorthMarker.Value;
            _northRect.gameObject.SetActive(showNorth);
            if (showNorth)
            {
                // The label is on the root, so it is placed by hand at the same angle the
                // container gives world north. For example, yaw 90 puts it at (-1, 0)·r, and size
                // 280 gives r = 118.
                var np = rotate
                    ? new Vector2(-Mathf.Sin(yaw * Mathf.Deg2Rad), Mathf.Cos(yaw * Mathf.Deg2Rad)) * (clampRadius - 12f)
                    : new Vector2(0f, clampRadius - 12f);
                _northRect.anchoredPosition = np;
            }

            // ---- Stage / teleporter info strip ----
            bool showStage = cfg.ShowStageInfo.Value;
            _stageRect.gameObject.SetActive(showStage);
            if (showStage)
            {
                // Keeps the strip as wide as the map.
                _stageRect.sizeDelta = new Vector2(size, 26f);
                // Starts from the localized scene name when a scene definition exists. The first
                // visible teleporter then adds its rounded distance, e.g. "…  ·  TP 42m", or the
                // distance alone when there is no name.
                string info = null;
                var scene = SceneInfo.instance;
                if (scene && scene.sceneDef)
                    info = Language.GetString(scene.sceneDef.nameToken);
                // Teleporter: first one's live distance.
                foreach (var mk in MapScanner.Visible)
                    if (mk.Kind == MapKind.Teleporter && mk.Teleporter)
                    {
                        info = (string.IsNullOrEmpty(info) ? "" : info + "  ·  ")
                               + "TP " + Mathf.RoundToInt(mk.Distance) + "m";
                        break;
                    }
                // When no text could be built, the label keeps its previous text. Otherwise it is
                // written only when the text changes.
                if (!string.IsNullOrEmpty(info) && _stageLabel.text != info) _stageLabel.text = info;
            }

            // Position markers. Walks every tracked marker, so the icon of one the scanner hid
            // (Show is false) is turned off too.
            foreach (var m in MapScanner.All)
            {
                // Skips markers with no icon and icons whose root is gone; Unity's == null is true
                // for destroyed objects.
                if (!_icons.TryGetValue(m.Id, out var inst) || inst.Root == null) continue;
                if (!m.Show)
                {
                    if (inst.Root.activeSelf) inst.Root.SetActive(false);
                    HideChargeRing(m.Id);
                    continue;
                }

                // Scales the marker's Delta by zoom into container units.
                Vector2 pos = m.Delta * zoom;
                float dist = pos.magnitude;
                bool edge = false;
                if (dist > clampRadius)
                {
                    // With clamping off, markers beyond the radius are hidden instead of pinned to
                    // the rim, and so is a teleporter's charge ring.
                    if (!clamp) { if (inst.Root.activeSelf) inst.Root.SetActive(false); HideChargeRing(m.Id); continue; }
                    // Pins the marker to the rim along its own direction. For example, with
                    // clampRadius 130, (0, 260) has distance 260, is scaled by 0.5 to (0, 130) and
                    // is flagged as an edge marker.
                    pos *= clampRadius / dist;
                    edge = true;
                }
                if (!inst.Root.activeSelf) inst.Root.SetActive(true);
                inst.Root.transform.localPosition = new Vector3(pos.x, pos.y, 0f);
                inst.Root.transform.localRotation = iconRot;

                var imgRect = inst.Image.rectTransform;
                // Base size per kind times the global icon scale, shrunk to 85% when pinned. For
                // example, 16·1.25 = 20, or 17 at the edge.
                float want = cfg.Kinds[m.Kind].Size.Value * iconScale * (edge ? 0.85f : 1f);
                if (!Mathf.Approximately(imgRect.sizeDelta.x, want))
                    imgRect.sizeDelta = new Vector2(want, want);

                if (inst.Image.sprite != m.Sprite) inst.Image.sprite = m.Sprite;
                // The resolved colour is built first and the alpha of unavailable purchases is set
                // afterwards, so 0.35 replaces whatever alpha the kind colour had.
                Color col = IconLibrary.GetColor(m, cfg.Kinds[m.Kind].Color.Value);
                // Dim purchases that are not available right now.
                if (m.Purchase != null && !m.Purchase.available) col.a = 0.35f;
                inst.Image.color = col;

                // Elevation arrow.
                bool elevVisible = drawElevation && Mathf.Abs(m.YOffset) > elevThreshold;
                if (inst.Elevation.gameObject.activeSelf != elevVisible)
                    inst.Elevation.gameObject.SetActive(elevVisible);
                if (elevVisible)
                {
                    inst.ElevationRect.localRotation = Quaternion.Euler(0, 0, m.YOffset > 0 ? -90f : 90f);
                }

                // Teleporter charge: holdout zone ring + %.
                bool isTp = m.Kind == MapKind.Teleporter && m.Teleporter != null;
                // A pinned icon is not at its true spot, so its zone ring and charge percentage
                // are hidden.
                bool inPlay = !edge; // icon is at its true position, not pinned to the rim
                if (_chargeRings.TryGetValue(m.Id, out var chargeRing))
                {
                    // A teleporter without a holdout controller counts as radius 0, which keeps
                    // its ring hidden.
                    float zoneRadius = isTp && m.Teleporter.holdoutZoneController
                        ? m.Teleporter.holdoutZoneController.currentRadius : 0f;
                    float zonePx = zoneRadius * 2f * zoom;
                    // zonePx is the zone's diameter on the map. The ring shows for radii above 1
                    // up to three map widths; e.g. radius 60 at zoom 2 is 240, shown on a 280 map,
                    // which allows up to 840.
                    bool ringVisible = isTp && inPlay && zoneRadius > 1f && zonePx <= size * 3f;
                    if (chargeRing.gameObject.activeSelf != ringVisible) chargeRing.gameObject.SetActive(ringVisible);
                    if (ringVisible)
                    {
                        chargeRing.localPosition = new Vector3(pos.x, pos.y, 0f);
                        if (!Mathf.Approximately(chargeRing.sizeDelta.x, zonePx))
                            chargeRing.sizeDelta = new Vector2(zonePx, zonePx);
                        var ringImg = chargeRing.GetComponent<Image>();
                        // Reuses the icon's tint at alpha 0.3, so the ring matches the marker but
                        // stays faint.
                        Color ringCol = col;
                        ringCol.a = 0.3f;
                        if (ringImg.color != ringCol) ringImg.color = ringCol;
                    }
                }

                // Icons built without a ChargeText never show a percentage.
                if (inst.ChargeText != null)
                {
                    bool chargeVisible = isTp && inPlay && m.Teleporter.isCharging;
                    if (inst.ChargeRect.gameObject.activeSelf != chargeVisible)
                        inst.ChargeRect.gameObject.SetActive(chargeVisible);
                    if (chargeVisible)
                    {
                        // The fraction is clamped to 0–1 and rounded, e.g. 0.666 becomes 67%; the
                        // text is only reassigned when it changes.
                        float charge01 = Mathf.Clamp01(m.Teleporter.chargeFraction);
                        int pct = Mathf.RoundToInt(charge01 * 100f);
                        string pctText = pct + "%";
                        if (inst.ChargeText.text != pctText) inst.ChargeText.text = pctText;
                    }
                }
            }
        }

        // The charge ring is not under the icon's root, so hiding the icon leaves it drawn.
        private void HideChargeRing(int id)
        {
            // Does nothing for Ids without a charge ring, such as non-teleporter markers.
            if (_chargeRings.TryGetValue(id, out var ring) && ring.gameObject.activeSelf) ring.gameObject.SetActive(false);
        }

        // Generated once and shared by every view.
        private static void EnsureSprites()
        {
            // All four sprites are set together, so checking one of them shows whether generation
            // has already run.
            if (_circleSprite != null) return;
            _circleSprite = TextureGen.MakeSprite(TextureGen.CircleAlpha(256));
            _circleRingSprite = TextureGen.MakeSprite(TextureGen.RingAlpha(256, 3f));
            _squareRingSprite = TextureGen.MakeSprite(TextureGen.RectRingAlpha(256, 3f));
            // A tiny solid sprite that Image stretches to any size. It serves as the square mask
            // and backdrop and as the initial backdrop.
            _whiteSprite = TextureGen.MakeSprite(TextureGen.SolidAlpha(4));
        }

        private static void Stretch(RectTransform rt)
        {
            // Zero offsets between full-range anchors make the child match its parent's rect
            // exactly, following the size changes Refresh makes.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// Creates a full-size, non-raycast image on the UI layer. Its draw order follows the order
        /// of creation among its siblings.
        /// </summary>
        private static Image AddStretched(RectTransform parent, string name, Sprite sprite, Color color)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image));
            go.layer = 5;
            var rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            Stretch(rect);
            var img = go.GetComponent<Image>();
            img.sprite = sprite;
            img.color = color;
            img.raycastTarget = false;
            return img;
        }
    }
}
