/// <summary>
/// Typed collection that returns typed enumerators and still exposes the untyped cursor it
/// inherits.
/// </summary>
internal interface IItemCollection<T> : ICursorSource
{
    IItemEnumerator<T> GetEnumerator();
}
