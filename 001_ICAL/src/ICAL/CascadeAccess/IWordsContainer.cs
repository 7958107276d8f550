/*
 * Declares a type that exposes an engine word collection through Words.
 */
namespace ICAL.CascadeAccess
{
    public interface IWordsContainer
    {
        Kofax.Cascade.XDoc.CscXDocWords Words { get; }
    }
}
