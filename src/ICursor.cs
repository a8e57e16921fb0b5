/// <summary>
/// Untyped forward cursor that advances with MoveNext, reads items as object, and can Reset.
/// </summary>
internal interface ICursor
{
    bool MoveNext();

    object GetCurrent();

    void Reset();
}
