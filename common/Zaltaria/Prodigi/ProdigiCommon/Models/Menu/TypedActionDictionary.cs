namespace Zaltaria.Prodigi.ProdigiCommon.Models.Menu;

/// <summary>
/// Actions of menu items taking an argument, by item key.
/// </summary>
public sealed class TypedActionDictionary<T> : Dictionary<string, Action<T>>;
