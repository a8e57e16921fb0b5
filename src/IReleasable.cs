/// <summary>
/// Declares a single Dispose method for releasing whatever the implementer holds.
/// </summary>
internal interface IReleasable
{
    void Dispose();
}
