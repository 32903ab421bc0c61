using System;
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using UnityEngine;

namespace OpenMinimap.Tracking
{
    // Periodic scan that finds every purchasable interactable in the stage and maps it to a
    // MapKind.
    public static class MapScanner
    {
        /// <summary>
        /// Timer rescans run every 2 seconds of unscaled time, so pausing or slow motion does not
        /// stretch the interval.
        /// </summary>
        private const float RescanInterval = 2f;
        // After an interactable is used or a one-shot event fires, rescan early so it turns off
        // within a beat instead of lingering until the next timer tick.
        private const float EventRescanCooldown = 0.5f;
        /// <summary>
        /// Enemies past this count are left out of seen, so any markers they already had are
        /// dropped by RemoveUnseen; which ones survive follows FindObjectsOfType order.
        /// </summary>
        private const int MaxEnemyMarkers = 200;
        // Shop terminals this close to each other on the ground plane count as one triple shop.
        private const float TripleShopClusterRadius = 4f;

        // Shrines wait longer before hiding once they stop being available.
        private const float ShrineHideGraceSeconds = 10f;
        // Lock-style markers vanish as soon as used, but a short grace window tolerates brief
        // availability hiccups that would otherwise make the icon flicker off and back on.
        private const float UsedHideGraceSeconds = 0.75f;

        private static float _nextRescan;
        /// <summary>
        /// float.MaxValue means no event rescan is pending.
        /// </summary>
        private static float _eventRescanAt = float.MaxValue;
        /// <summary>
        /// Reset by Clear so the next Update scans straight away.
        /// </summary>
        private static bool _scannedOnce;

        private static readonly string[] RelicHints =
        {
            "Hex", "Reliquary", "Gong", "Nkuhana", "Hallowed", "Veil", "Compulsion", "Descent", "Concept"
        };

        /// <summary>
        /// Keyed by the Unity instance id of the component the marker was first created for.
        /// </summary>
        private static readonly Dictionary<int, TrackedMarker> Markers = new Dictionary<int, TrackedMarker>(256);
        private static readonly List<TrackedMarker> VisibleList = new List<TrackedMarker>(256);
        /// <summary>
        /// Removals are gathered here first because a Dictionary cannot be changed while it is
        /// being enumerated.
        /// </summary>
        private static readonly List<TrackedMarker> StaleBuffer = new List<TrackedMarker>(32);


        // Cached PickupIndex-flavored fields/properties per concrete MonoBehaviour type, so
        // ReadPickupIndex doesn't re-walk member lists with GetComponents allocations per marker.
        private static readonly Dictionary<Type, MemberInfo[]> PickupIndexMembers =
            new Dictionary<Type, MemberInfo[]>(64);

        public static event Action<TrackedMarker> MarkerAdded;
        public static event Action<TrackedMarker> MarkerRemoved;

        public static IReadOnlyList<TrackedMarker> Visible => VisibleList;
        /// <summary>
        /// Live view over the dictionary; enumerating it while a scan adds or removes markers
        /// throws.
        /// </summary>
        public static IEnumerable<TrackedMarker> All => Markers.Values;

        public static void OnStageStarted()
        {
            // Clear raises MarkerRemoved for every old marker before the new stage is scanned; it
            // also resets _scannedOnce, so the next Update scans once more.
            Clear();
            ForceScan();
        }

        // Asks Update to run a scan once the cooldown has passed.
        public static void QueueEventRescan()
        {
            // Each call pushes the deadline back, so a burst of events ends in one scan 0.5 s
            // after the last call, unless the timer fires first.
            _eventRescanAt = Time.unscaledTime + EventRescanCooldown;
        }

        public static void Update()
        {
            // Scan on the first frame, on the timer, or when an event asked for it; the markers
            // themselves are refreshed every frame.
            if (!_scannedOnce
                || Time.unscaledTime >= _nextRescan
                || Time.unscaledTime >= _eventRescanAt)
            {
                ForceScan();
                // Any scan, event-driven or not, restarts the timer and consumes a pending event
                // request.
                _nextRescan = Time.unscaledTime + RescanInterval;
                _eventRescanAt = float.MaxValue;
                // Set even when ForceScan returned early without a SceneInfo, so retries then
                // follow the 2 second timer.
                _scannedOnce = true;
            }

            Refresh();
        }

        public static void ForceScan()
        {
            // Without a SceneInfo there is no stage; existing markers are left untouched.
            if (!SceneInfo.instance) return;

            var seen = new HashSet<int>(Markers.Count * 2);

            ScanPurchasables(seen);
            ScanTeleporter(seen);
            ScanGenericInteractions(seen);
            ScanPickups(seen);
            ScanCharacters(seen);

            // Must run after every scan has filled seen; anything not found this pass, such as an
            // enemy over the cap, is dropped and reported.
            RemoveUnseen(seen);
        }

        public static void Clear()
        {
            // Listeners hear about each marker before the dictionary is emptied.
            foreach (var marker in Markers.Values)
                MarkerRemoved?.Invoke(marker);
            Markers.Clear();
            VisibleList.Clear();
            _scannedOnce = false;
        }

        private static void RemoveUnseen(HashSet<int> seen)
        {
            StaleBuffer.Clear();
            foreach (var kv in Markers)
            {
                if (!seen.Contains(kv.Key))
                    StaleBuffer.Add(kv.Value);
            }

            foreach (var marker in StaleBuffer)
            {
                Markers.Remove(marker.Id);
                MarkerRemoved?.Invoke(marker);
            }
        }

        // Returns the existing marker for this id or creates one. Existing markers take the
        // kind of the latest scan.
        private static TrackedMarker GetOrCreate(int id, Component source, MapKind kind)
        {
            // An existing marker keeps its Source and Transform; only the kind is updated, so a
            // triple shop that moved to another terminal stays there.
            if (Markers.TryGetValue(id, out var existing))
            {
                existing.Kind = kind;
                return existing;
            }

            TrackedMarker marker = new TrackedMarker
            {
                Id = id,
                Source = source,
                Transform = source.transform,
                Kind = kind,
            };
            Markers[id] = marker;
            MarkerAdded?.Invoke(marker);
            return marker;
        }

        private static bool IsEnemyKind(MapKind kind) =>
            kind == MapKind.Enemy || kind == MapKind.EnemyElite || kind == MapKind.EnemyBoss;

        // Bosses win over elites; a missing body counts as a plain enemy.
        private static MapKind ClassifyEnemy(CharacterBody body)
        {
            // Unity's bool check also treats a destroyed body as missing.
            if (body && body.isBoss) return MapKind.EnemyBoss;
            if (body && body.isElite) return MapKind.EnemyElite;
            return MapKind.Enemy;
        }

        // Runs every frame: prunes markers whose source was destroyed, hides used interactables,
        // reclassifies enemies, refreshes the teleporter tint and rebuilds the visible list.
        private static void Refresh()
        {
            VisibleList.Clear();
            StaleBuffer.Clear();

            foreach (var marker in Markers.Values)
            {
                // A destroyed source compares false; removal waits until after the loop because
                // the dictionary is being enumerated.
                if (!marker.Source)
                {
                    StaleBuffer.Add(marker);
                    continue;
                }

                var barrel = marker.Barrel;
                // An opened barrel stays hidden, since the available branch below never unhides
                // it.
                if (barrel != null && barrel.Networkopened) marker.Hidden = true;

                // Purchasables hide once they have stayed unavailable past their grace window
                // and show again when they become available (unless the barrel is open).
                PurchaseInteraction purchase = marker.Purchase;
                if (purchase != null)
                {
                    bool available = purchase.available;
                    marker.Available = available;

                    if (available)
                    {
                        // -1 means no grace clock is running; it restarts from zero the next time
                        // the purchasable goes unavailable.
                        marker.UnavailableSince = -1f;
                        if (marker.Hidden && !(barrel != null && barrel.Networkopened))
                            marker.Hidden = false;
                    }
                    else
                    {
                        // The start time is taken only on the first unavailable frame. Example: a
                        // shrine unavailable from t=100 hides at t=110, a chest at t=100.75.
                        if (marker.UnavailableSince < 0f)
                            marker.UnavailableSince = Time.unscaledTime;

                        // Shrines get a longer grace window than other purchasables.
                        float grace = marker.Kind == MapKind.Shrine
                            ? ShrineHideGraceSeconds
                            : UsedHideGraceSeconds;
                        if (Time.unscaledTime - marker.UnavailableSince >= grace)
                            marker.Hidden = true;
                    }
                }

                var body = marker.Body;

                // Only markers that are already enemies are reclassified, so allies never turn
                // into enemy kinds; a marker without a body keeps its kind.
                if (body != null && IsEnemyKind(marker.Kind))
                {
                    var kind = ClassifyEnemy(body);
                    if (kind != marker.Kind) marker.Kind = kind;
                }



                TeleporterInteraction teleporter = marker.Teleporter;
                // The teleporter tint is refreshed every frame.
                if (teleporter != null)
                {
                    marker.TintColor = IconLibrary.GetTeleporterTint(teleporter);
                }

                // Hidden markers stay tracked and updated; they are only left out of the visible
                // list, which is rebuilt every frame.
                if (!marker.Hidden) VisibleList.Add(marker);
            }

            foreach (var m in StaleBuffer)
            {
                Markers.Remove(m.Id);
                MarkerRemoved?.Invoke(m);
            }
        }

        // --- Purchasable classification ---

        private static void ScanPurchasables(HashSet<int> seen)
        {
            // Every terminal is classified before any marker is touched because clustering needs
            // the kinds of all of them.
            var found = new List<(PurchaseInteraction Purchase, MapKind Kind, bool Tinted)>(64);
            foreach (var pi in UnityEngine.Object.FindObjectsOfType<PurchaseInteraction>())
            {
                if (!pi) continue;
                MapKind kind = Classify(pi, out bool tinted);
                found.Add((pi, kind, tinted));
            }

            // A shop terminal with at least two other shop terminals close by is part of a triple shop.
            var clustered = new HashSet<int>();
            foreach (var entry in found)
            {
                // Only plain Multishop entries cluster; terminals under a MultiShopController are
                // already MultishopTriple and skip this.
                if (entry.Kind != MapKind.Multishop) continue;

                int neighbours = 0;
                foreach (var other in found)
                {
                    if (other.Kind == MapKind.Multishop
                        && !ReferenceEquals(other.Purchase, entry.Purchase)
                        && WithinXZ(entry.Purchase.transform.position, other.Purchase.transform.position,
                            TripleShopClusterRadius))
                        neighbours++;
                }

                // Neighbours are counted from this terminal only. Example: terminals at x = 0, 3
                // and 6 on the same z: the middle one has two within 4, the ends one each, so only
                // the middle one is clustered.
                if (neighbours >= 2) clustered.Add(entry.Purchase.GetInstanceID());
            }

            foreach (var entry in found)
            {
                var pi = entry.Purchase;
                int id = pi.GetInstanceID();
                // Recorded before a possible merge, so a folded terminal's id still counts as
                // seen.
                seen.Add(id);

                MapKind kind = entry.Kind;
                if (kind == MapKind.Multishop && clustered.Contains(id))
                {
                    // The first clustered terminal with no triple marker nearby becomes one;
                    // GetOrCreate adds it at once, so later terminals in the same pass fold into
                    // it. Once it exists, every clustered terminal near it, its own source
                    // included, takes this path.
                    if (MergeTripleShop(pi)) continue;
                    kind = MapKind.MultishopTriple;
                }

                TrackedMarker marker = GetOrCreate(id, pi, kind);
                marker.Purchase = pi;
                // Tint is reset each scan and set again only for tinted kinds.
                marker.TintColor = Color.clear;
                // Only plain barrels get the barrel reference, so only they use the opened check
                // in Refresh.
                if (kind == MapKind.Barrel)
                    marker.Barrel = pi.GetComponent<BarrelInteraction>();
                if (entry.Tinted)
                    marker.TintColor = TintFor(pi);
            }
        }

        // Folds a clustered terminal into a nearby triple-shop marker, which moves over to this
        // terminal when it is available and the current one is not. Returns false when there is
        // no such marker yet.
        private static bool MergeTripleShop(PurchaseInteraction pi)
        {
            Vector3 position = pi.transform.position;
            TrackedMarker triple = null;
            // The first match in dictionary enumeration order wins, and that order is not
            // specified.
            foreach (var marker in Markers.Values)
            {
                if (marker.Kind == MapKind.MultishopTriple && marker.Transform
                    && WithinXZ(position, marker.Transform.position, TripleShopClusterRadius))
                {
                    triple = marker;
                    break;
                }
            }

            if (triple == null) return false;

            bool available = pi.available;
            bool tripleAvailable = triple.Purchase && triple.Purchase.available;
            // The marker follows an available terminal so the icon stays while any terminal in the
            // cluster can still be bought; its Id and dictionary key stay those of the first
            // terminal.
            if (available && !tripleAvailable)
            {
                triple.Source = pi;
                triple.Transform = pi.transform;
                triple.Purchase = pi;
                triple.Hidden = false;
                triple.Available = true;
                triple.UnavailableSince = -1f;
                triple.TintColor = TintFor(pi);
            }

            int id = pi.GetInstanceID();
            // A terminal that got its own marker before the cluster formed loses it; the check
            // keeps the triple's own marker.
            if (Markers.TryGetValue(id, out var own) && own != triple)
            {
                Markers.Remove(id);
                MarkerRemoved?.Invoke(own);
            }

            return true;
        }

        /// <summary>
        /// Ground-plane test on squared distances, so height is ignored and no square root is
        /// taken. Example: dx = 3, dz = 3 gives 18 &gt; 16, outside a radius of 4.
        /// </summary>
        private static bool WithinXZ(Vector3 a, Vector3 b, float radius)
        {
            float dx = a.x - b.x;
            float dz = a.z - b.z;
            return dx * dx + dz * dz <= radius * radius;
        }

        /// <summary>
        /// Case-insensitive substring test; null or empty gives false.
        /// </summary>
        private static bool IsPortalToken(string token) =>
            !string.IsNullOrEmpty(token)
            && (token.IndexOf("PORTAL", StringComparison.OrdinalIgnoreCase) >= 0
                || token.IndexOf("GOLDSHORE", StringComparison.OrdinalIgnoreCase) >= 0
                || token.IndexOf("TOTEM", StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>
        /// Checks run in order and the first match wins, so components beat context tokens, which
        /// beat prefab names. tinted ends true only for category chests and shop terminals.
        /// </summary>
        private static MapKind Classify(PurchaseInteraction pi, out bool tinted)
        {
            tinted = false;
            GameObject go = pi.gameObject;
            const StringComparison cmp = StringComparison.OrdinalIgnoreCase;

            // Barrels: the Equipment Barrel is told apart by its context token or prefab name.
            if (pi.GetComponent<BarrelInteraction>() != null)
            {
                string token = pi.contextToken;
                bool equipmentBarrel = (!string.IsNullOrEmpty(token)
                        && token.IndexOf("EQUIPMENTBARREL", cmp) >= 0)
                    || go.name.IndexOf("EquipmentBarrel", cmp) >= 0;
                return equipmentBarrel ? MapKind.EquipmentBarrel : MapKind.Barrel;
            }

            // Option chests are either a Command Cube or a void potential, by prefab name.
            if (pi.GetComponent<OptionChestBehavior>())
                return go.name.IndexOf("Potential", cmp) < 0 ? MapKind.CommandCube : MapKind.VoidPotential;

            // Chests: the prefab name picks out gold and category chests.
            if (pi.GetComponent<ChestBehavior>())
            {
                if (go.name.IndexOf("GoldChest", cmp) >= 0) return MapKind.GoldChest;

                // Category chests are tinted to show their category.
                if (go.name.IndexOf("CategoryChest", cmp) >= 0)
                {
                    tinted = true;
                    return MapKind.CategoryChest;
                }

                return MapKind.Chest;
            }

            // Shrines are classified by component first.
            if (pi.GetComponent<ShrineBehavior>() != null) return MapKind.Shrine;

            // Celestine (Halcyon) Shrine does not inherit ShrineBehavior, despite being a shrine.
            if (pi.GetComponent<HalcyoniteShrineInteractable>() != null) return MapKind.Shrine;

            // Shared Shrine / Rebirth Shrine are also non-ShrineBehavior PurchaseInteractions.
            if (pi.GetComponent<ShrineRebirthController>() != null) return MapKind.Shrine;

            // Geodes are not ShrineBehaviors either.
            if (pi.GetComponent<GeodeController>() != null) return MapKind.Shrine;

            // Newt Stone: classify by exact component/type, independent of its prompt token.
            var newtStatue = pi.GetComponent<PortalStatueBehavior>();
            if (newtStatue != null && newtStatue.portalType == PortalStatueBehavior.PortalType.Shop)
                return MapKind.NewtAltar;

            // Drones and the Scrapper carry a dedicated component; resolve them directly.
            if (pi.GetComponent<SummonMasterBehavior>() != null)
            {
                return go.name.IndexOf("Broken", cmp) < 0 ? MapKind.Drone : MapKind.DroneBroken;
            }

            if (pi.GetComponent<ScrapperController>() != null) return MapKind.Scrapper;

            // Gold shrine variant reports through a bool rather than a distinct contextToken,
            // so check this before any generic token/name matching.
            if (pi.isGoldShrine) return MapKind.Shrine;

            string ctx = pi.contextToken;

            // Printers announce themselves through the DUPLICATOR context token.
            if (!string.IsNullOrEmpty(ctx) && ctx.IndexOf("DUPLICATOR", cmp) >= 0)
                return MapKind.Printer;

            // Terminals under a multishop controller form a tinted triple shop. They become
            // MultishopTriple here, so they never reach the clustering pass.
            if (pi.GetComponentInParent<MultiShopController>())
            {
                tinted = true;
                return MapKind.MultishopTriple;
            }

            if (pi.GetComponent<ShopTerminalBehavior>())
            {
                tinted = true;
                return MapKind.Multishop;
            }

            // Other terminals and portals are recognised by their context token.
            if (!string.IsNullOrEmpty(ctx))
            {
                if (ctx.IndexOf("TERMINAL", cmp) >= 0)
                {
                    tinted = true;
                    return MapKind.Multishop;
                }

                if (IsPortalToken(ctx)) return MapKind.Portal;
            }

            // In this fallback earlier hints win: a name matching both a printer hint and "Shrine"
            // is a printer.
            string name = go.name;

            // Fall back to the prefab name.
            if (name.IndexOf("Duplicator", cmp) >= 0
                || name.IndexOf("Printer", cmp) >= 0
                || name.IndexOf("Cauldron", cmp) >= 0
                || name.IndexOf("Distributor", cmp) >= 0)
                return MapKind.Printer;
            if (name.IndexOf("Multishop", cmp) >= 0
                || name.IndexOf("ShopTerminal", cmp) >= 0)
            {
                tinted = true;
                return MapKind.Multishop;
            }
            if (name.IndexOf("Shrine", cmp) >= 0) return MapKind.Shrine;
            if (name.IndexOf("Scrapper", cmp) >= 0) return MapKind.Scrapper;
            if (name.IndexOf("Potential", cmp) >= 0) return MapKind.VoidPotential;
            if (name.IndexOf("CommandCube", cmp) >= 0) return MapKind.CommandCube;

            // For context tokens the portal hints were checked above, before relic hints; for
            // names relic hints come first.
            if (MatchesRelic(ctx) || MatchesRelic(name)) return MapKind.Relic;

            if (IsPortalToken(name)) return MapKind.Portal;

            // "Broken" is tested before "Drone" so a broken drone's name does not land on the
            // plain drone kind.
            if (name.IndexOf("Broken", cmp) >= 0) return MapKind.DroneBroken;
            if (name.IndexOf("Drone", cmp) >= 0) return MapKind.Drone;

            return MapKind.Other;
        }

        // Damage/healing/utility tints come from the object name; otherwise the color of the
        // pickup the interactable offers is used. Anything else stays clear.
        private static Color32 TintFor(PurchaseInteraction pi)
        {
            // Name hints take priority over the offered pickup's color.
            string name = pi.gameObject.name;
            const StringComparison cmp = StringComparison.OrdinalIgnoreCase;
            if (name.IndexOf("Damage", cmp) >= 0) return new Color32(255, 64, 64, 255);
            if (name.IndexOf("Healing", cmp) >= 0) return new Color32(96, 255, 128, 255);
            if (name.IndexOf("Utility", cmp) >= 0) return new Color32(96, 176, 255, 255);

            PickupIndex pickup = ReadPickupIndex(pi.gameObject);
            if (pickup.isValid)
            {
#pragma warning disable CS0618
                // GetPickupDef is marked obsolete; the warning is silenced only around this call.
                var def = PickupCatalog.GetPickupDef(pickup);
#pragma warning restore CS0618
                // A default base color counts as no color.
                if (def != null && def.baseColor != default)
                    return def.baseColor;
            }

            // Clear is the untinted value, matching TrackedMarker's default.
            return Color.clear;
        }

        // Probes every MonoBehaviour on the object for a valid PickupIndex rather than assuming
        // a field name.
        private static PickupIndex ReadPickupIndex(GameObject go)
        {
            // Enumerate every concrete MonoBehaviour type on this object.
            foreach (var mb in go.GetComponents<MonoBehaviour>())
            {
                // Destroyed components compare false.
                if (!mb) continue;
                var type = mb.GetType();

                // Types with no such member cache an empty array, so reflection runs once per
                // type.
                if (!PickupIndexMembers.TryGetValue(type, out var members))
                {
                    var list = new List<MemberInfo>(4);
                    foreach (var f in type.GetFields(BindingFlags.Public
                                                     | BindingFlags.NonPublic
                                                     | BindingFlags.Instance))
                        if (f.FieldType == typeof(PickupIndex)) list.Add(f);
                    foreach (var p in type.GetProperties(BindingFlags.Public
                                                         | BindingFlags.NonPublic
                                                         | BindingFlags.Instance))
                        if (p.PropertyType == typeof(PickupIndex) && p.CanRead
                            && p.GetIndexParameters().Length == 0) list.Add(p);
                    members = list.ToArray();
                    PickupIndexMembers[type] = members;
                }

                // The first valid index in component and member order wins.
                foreach (var member in members)
                {
                    // A getter that throws is skipped and the next member is tried.
                    try
                    {
                        PickupIndex idx;
                        switch (member)
                        {
                            case FieldInfo f:
                                idx = (PickupIndex)f.GetValue(mb);
                                break;
                            case PropertyInfo p:
                                idx = (PickupIndex)p.GetValue(mb);
                                break;
                            default:
                                continue;
                        }

                        if (idx.isValid) return idx;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Returned when no component offers a valid index.
            return PickupIndex.none;
        }

        // --- Non-purchasable classification ---

        private static void ScanTeleporter(HashSet<int> seen)
        {
            foreach (var teleporter in UnityEngine.Object.FindObjectsOfType<TeleporterInteraction>())
            {
                if (!teleporter) continue;
                seen.Add(teleporter.GetInstanceID());
                GetOrCreate(teleporter.GetInstanceID(), teleporter, MapKind.Teleporter).Teleporter = teleporter;
            }
        }

        private static void ScanGenericInteractions(HashSet<int> seen)
        {
            foreach (var gi in UnityEngine.Object.FindObjectsOfType<GenericInteraction>())
            {
                if (!gi) continue;
                seen.Add(gi.GetInstanceID());

                string token = gi.contextToken;
                string name = gi.gameObject.name;
                MapKind kind;
                if (IsPortalToken(token) || IsPortalToken(name))
                    kind = MapKind.Portal;
                else if (MatchesRelic(token) || MatchesRelic(name))
                    kind = MapKind.Relic;
                else
                    kind = MapKind.Other;

                // Generic interactions are tracked even when they match no hint, as Other.
                GetOrCreate(gi.GetInstanceID(), gi, kind);
            }
        }

        // Relic-style interactables are recognised by a list of name hints.
        private static bool MatchesRelic(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            foreach (var hint in RelicHints)
                if (s.IndexOf(hint, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return false;
        }

        private static void ScanPickups(HashSet<int> seen)
        {
            foreach (var grab in UnityEngine.Object.FindObjectsOfType<GenericPickupController>())
            {
                if (!grab) continue;
                // Pickups without a valid index get no marker, and an existing one is dropped by
                // RemoveUnseen.
                if (!grab.pickupIndex.isValid || grab.pickupIndex == PickupIndex.none) continue;
                seen.Add(grab.GetInstanceID());
                GetOrCreate(grab.GetInstanceID(), grab, MapKind.GroundItem).Pickup = grab;
            }
        }

        private static void ScanCharacters(HashSet<int> seen)
        {
            int enemyCount = 0;

            // One pass over all live TeamComponents covers players, minions and enemies.
            var teams = UnityEngine.Object.FindObjectsOfType<TeamComponent>();
            for (int i = 0; i < teams.Length; i++)
            {
                var team = teams[i];
                if (!team) continue;

                MapKind kind;
                switch (team.teamIndex)
                {
                    case TeamIndex.Player:
                    {
                        var body = team.GetComponent<CharacterBody>();
                        // Player-team objects without a body are skipped.
                        if (!body) continue;

                        if (body.isPlayerControlled)
                        {
                            kind = MapKind.OtherPlayer;
                        }
                        else
                        {
                            // Only player-owned minions (drones, turrets, beetles) are
                            // allies; skip friendly-AI NPCs with a valid live body.
                            var master = body.master;
                            var ownership = master ? master.GetComponent<MinionOwnership>() : null;
                            // A minion needs a master whose MinionOwnership names an owner;
                            // otherwise it gets no marker.
                            if (!ownership || ownership.ownerMaster == null) continue;
                            kind = MapKind.Minion;
                        }
                        break;
                    }

                    case TeamIndex.Monster:
                    case TeamIndex.Lunar:
                    case TeamIndex.Void:
                        // Enemy markers are capped per scan.
                        if (enemyCount >= MaxEnemyMarkers) continue;
                        // A missing body still yields a plain Enemy marker.
                        kind = ClassifyEnemy(team.GetComponent<CharacterBody>());
                        break;

                    default:
                        continue;
                }

                seen.Add(team.GetInstanceID());
                TrackedMarker marker = GetOrCreate(team.GetInstanceID(), team, kind);
                // The count rises only when a marker is kept, so the cap counts enemy markers, not
                // every enemy component seen.
                if (IsEnemyKind(kind)) enemyCount++;

                // Null for enemies without a body; Refresh then leaves their kind alone.
                marker.Body = team.GetComponent<CharacterBody>();
            }
        }
    }
}
