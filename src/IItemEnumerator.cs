/// <summary>
/// Typed cursor that must be released, whose GetCurrent hides the object-returning version with T.
/// </summary>
internal interface IItemEnumerator<T> : ICursor, IReleasable
{
    new T GetCurrent();
}
