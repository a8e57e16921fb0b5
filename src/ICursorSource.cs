/// <summary>
/// Hands out an ICursor for walking its items without a type parameter.
/// </summary>
internal interface ICursorSource
{
    ICursor GetCursor();
}
