/*
 * Enumerations for which widgets appear, the minimap's outline, and whether the map turns with the
 * camera.
 */
namespace OpenMinimap.Config
{
    // Which widgets are shown.
    public enum DisplayMode
    {
        Minimap,
        Compass,
        Both
    }

    public enum MapShape
    {
        Circle,
        Square
    }

    public enum MapOrientation
    {
        RotateWithPlayer,
        NorthUp
    }
}
