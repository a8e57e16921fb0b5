/*
 * Sound effects that can be requested for playback, from ticks to boundary hits.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.Models;

public enum PlayableSoundEffect
{
    Tick,
    Tap,
    MenuLabelIntPickerValue,
    BoundaryHit
}
