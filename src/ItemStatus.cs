/// <summary>
/// Internal status with one value, None, which is also the enum's default.
/// </summary>
internal enum ItemStatus
{
    None
}
