namespace Kofax.Cascade
{
    /// <summary>
    /// A property read with an index, such as ItemByName[name], Exists[name] or Top[page] on the
    /// engine's objects. C# declares no named property with an index, so the declarations return
    /// this; where the callers use the accessor form (get_ItemByName(name)), that is declared too.
    /// </summary>
    public interface IndexedProperty<TIndex, TValue>
    {
        TValue this[TIndex Index] { get; }
    }

    /// <summary>
    /// An engine collection that the callers only count and read by position.
    /// </summary>
    public interface IndexedList<TItem>
    {
        int Count { get; }
        TItem this[int Index] { get; }
    }

    /// <summary>
    /// What a locator definition runs; callers cast it to the locator kind they expect.
    /// </summary>
    public interface ICscExtractionMethod
    {
    }
}
