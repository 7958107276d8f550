/*
 * Exposes an image's integer Width and Height and its X and Y resolutions, all read-only.
 */
namespace ICAL.ComponentAccess
{
    public interface IImage : IComponentWrapper
    {
        int XResolution { get; }
        int YResolution { get; }
        int Width { get; }
        int Height { get; }
    }
}
