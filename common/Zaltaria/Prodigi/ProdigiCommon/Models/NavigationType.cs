/*
 * Two navigation directions, to the right or to the left.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.Models;

public enum NavigationType
{
    ToRight,
    ToLeft
}
