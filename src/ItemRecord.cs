/// <summary>
/// An internal value type declared with no members.
/// </summary>
internal struct ItemRecord
{
}
