/*
 * Holds two page zones, each preset to a new empty zone, plus a flag for limiting work to the
 * first page.
 */
namespace ICAL.CascadeAccess.Data
{
    public class AseSettings
    {
        public PageZone PageZoneA { get; set; } = new PageZone();
        public PageZone PageZoneB { get; set; } = new PageZone();
        public bool FirstPageOnly { get; set; }
    }
}
