using BepInEx.Configuration;
using OpenMinimap.Config;
using OpenMinimap.Tracking;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace OpenMinimap.UI;

/// <summary>
/// Lives on the controller's HUD object (same lifetime as the HUD). Owns the
/// minimap and compass views, drives the scanner, and runs a per-frame update
/// that computes both views' shared data (camera-relative bearing/distance).
/// </summary>
[DisallowMultipleComponent]
public sealed class MinimapController : MonoBehaviour
{
    private HUD _hud;
    private MinimapView _minimap;
    private CompassView _compass;

    private void Awake()
    {
        _hud = GetComponent<HUD>();

        // Canvas root for the views; fall back to this HUD's transform if the
        // instance's canvas cannot be resolved.
        Transform parent = transform;
        if (_hud && _hud.mainUIPanel)
        {
            var canvas = _hud.mainUIPanel.GetComponentInParent<Canvas>();
            if (canvas)
            {
                parent = canvas.transform;
            }
        }

        _minimap = new MinimapView(parent);
        _compass = new CompassView(parent);

        // Subscribe first, then replay markers the scanner already holds, so markers found before
        // this HUD existed still get icons.
        MapScanner.MarkerAdded += OnMarkerAdded;
        MapScanner.MarkerRemoved += OnMarkerRemoved;
        foreach (var m in MapScanner.All)
        {
            OnMarkerAdded(m);
        }
    }

    private void OnDestroy()
    {
        // The scanner events are static; leaving them hooked would keep calling into this
        // destroyed controller.
        MapScanner.MarkerAdded -= OnMarkerAdded;
        MapScanner.MarkerRemoved -= OnMarkerRemoved;
    }

    private void OnMarkerAdded(TrackedMarker m)
    {
        // The sprite is resolved before the views build icons, because MarkerIcon.Create reads
        // m.Sprite.
        m.Sprite = IconLibrary.ResolveSprite(m, Plugin.Config.Kinds[m.Kind].Icon.Value);
        _minimap.CreateIcon(m);
        _compass.CreateIcon(m);
    }

    private void OnMarkerRemoved(TrackedMarker m)
    {
        _minimap.DestroyIcon(m);
        _compass.DestroyIcon(m);
    }

    private void Update()
    {
        var cfg = Plugin.Config;

        // Runtime visibility toggle.
        var key = cfg.ToggleKey.Value;
        // An unbound hotkey (KeyCode.None) never toggles.
        if (key.MainKey != KeyCode.None && key.IsDown())
        {
            cfg.Enabled.Value = !cfg.Enabled.Value;
        }

        // Runs even while disabled, so tracking stays current for when the display is turned back
        // on.
        MapScanner.Update();

        // Camera/body can be absent (host died, loading frame); hide both views for
        // the frame rather than rendering stale bearings.
        var rig = _hud && _hud.cameraRigController ? _hud.cameraRigController : null;
        var cam = rig && rig.sceneCam ? rig.sceneCam.transform : null;
        var body = rig ? rig.targetBody : null;
        bool valid = cfg.Enabled.Value && cam != null && body != null;
        if (valid)
        {
            ComputeFrameData(cam, body);
        }

        var display = cfg.Display.Value;
        _minimap.SetVisible(valid && display != DisplayMode.Compass);
        _compass.SetVisible(valid && display != DisplayMode.Minimap);
        if (valid)
        {
            _minimap.Refresh(cam);
            _compass.Refresh(cam);
        }
    }

    /// <summary>
    /// Fills Delta/Distance/Bearing/BearingDelta/YOffset/Show per tracked marker
    /// relative to the camera, shared by both views so each updates in lockstep.
    /// </summary>
    private void ComputeFrameData(Transform cam, CharacterBody body)
    {
        var cfg = Plugin.Config;
        // Camera yaw, not body yaw: bearings follow where the player is looking.
        float camYaw = cam.eulerAngles.y;
        Vector3 origin = body.transform.position;

        // Every tracked marker, so one the scanner hid is flagged too and the views turn its icon off.
        foreach (var m in MapScanner.All)
        {
            // A marker whose object is gone, or that the scanner hid, is not shown; its other fields
            // keep last frame's values.
            if (!m.Transform || m.Hidden)
            {
                m.Show = false;
                continue;
            }

            Vector3 d = m.Transform.position - origin;
            // Distance is horizontal only; height goes to YOffset. Example: d = (3, 10, 4) gives
            // Distance 5, YOffset 10.
            m.Delta = new Vector2(d.x, d.z);
            m.Distance = m.Delta.magnitude;
            m.YOffset = d.y;
            // Degrees clockwise from +Z, matching Unity's yaw; a marker along +X gives 90.
            m.Bearing = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
            // Wrapped to [-180, 180]: Bearing 350 with camYaw 10 gives 20.
            m.BearingDelta = Mathf.DeltaAngle(m.Bearing, camYaw);
            m.Sprite = IconLibrary.ResolveSprite(m, cfg.Kinds[m.Kind].Icon.Value);
            // The object cast compares references, bypassing Unity's == overload; the player's own
            // body is never shown.
            m.Show = cfg.IsKindVisible(m.Kind) && (object)m.Body != body;
        }
    }
}
