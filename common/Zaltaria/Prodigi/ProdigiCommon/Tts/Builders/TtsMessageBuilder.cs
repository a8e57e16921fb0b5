namespace Zaltaria.Prodigi.ProdigiCommon.Tts.Builders;

/// <summary>
/// Joins the parts of a spoken message.
/// </summary>
public sealed class TtsMessageBuilder
{
    private readonly List<string> _parts = [];

    public TtsMessageBuilder AddText(string text)
    {
        _parts.Add(text);
        return this;
    }

    public string Build() => string.Join(' ', _parts);
}
