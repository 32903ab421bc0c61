/*
 * Carries one marker's source references, classification and display state; MapScanner fills the
 * references and keeps Kind, Hidden, Available, UnavailableSince and TintColor current.
 */
using RoR2;
using UnityEngine;

namespace OpenMinimap.Tracking
{
    // One tracked thing in the stage and its minimap state.
    public sealed class TrackedMarker
    {
        public int Id;
        public Component Source;
        public Transform Transform;
        public MapKind Kind;
        public PurchaseInteraction Purchase;
        public BarrelInteraction Barrel;
        public TeleporterInteraction Teleporter;
        public GenericPickupController Pickup;
        public CharacterBody Body;
        public bool Hidden;
        public bool Show;
        public Vector2 Delta;
        public float Distance;
        public float YOffset;
        public float Bearing;
        public float BearingDelta;
        public Sprite Sprite;
        public Color TintColor = Color.clear;
        public bool Available = true;
        /// <summary>
        /// Negative while available; otherwise the unscaled time it was first seen unavailable,
        /// which starts the grace window before Hidden is set.
        /// </summary>
        public float UnavailableSince = -1f;
    }
}
