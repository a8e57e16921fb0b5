namespace Zaltaria.Prodigi.ProdigiCommon.Models.Menu;

/// <summary>
/// Actions of menu items, by item key.
/// </summary>
public sealed class ActionDictionary : Dictionary<string, Action>;
