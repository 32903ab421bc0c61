namespace OpenMinimap.Tracking
{
    // A kind's icon: the game's own icon for that kind, or one of the generated white shapes.
    public enum MapIcon
    {
        InGame,
        FilledCircle,
        TriangleAlpha,
        HexAlpha
    }
}
