/*
 * Lists the crosshair choices stored in the config; Plugin's switch maps each name to a sprite.
 */
namespace CrosshairChanger.Utils
{
    public enum CrosshairSelection
    {
        Default,
        Radiation,
        Eye,
        Ellipsis,
        Compress,
        CodeCommit,
        Circle,
        Bullseye,
        Biohazard,
        ArrowsToEye,
        Crosshair1,
        Crosshair2,
        Crosshair3
    }
}
