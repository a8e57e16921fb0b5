/*
 * Pairs on-screen text with the text sent to speech. The spoken form falls back to the displayed
 * one, and plain strings convert implicitly.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.Models;

/// <summary>
/// A text with its on-screen form and its spoken form.
/// </summary>
public sealed class ReadableString(string displayString, string? ttsString = null)
{
    public string DisplayString { get; } = displayString;

    public string TtsString { get; } = ttsString ?? displayString;

    public static implicit operator ReadableString(string text) => new(text);

    /// <summary>
    /// Each form is formatted separately. Example: format "{0} of {1}" with args "3" and "5" shows
    /// "3 of 5", and the same is done with every TtsString.
    /// </summary>
    public static ReadableString Format(ReadableString format, params ReadableString[] args) =>
        new(string.Format(format.DisplayString, args.Select(a => a.DisplayString).ToArray()),
            string.Format(format.TtsString, args.Select(a => a.TtsString).ToArray()));

    public override string ToString() => DisplayString;
}
