/*
 * Three grades of network quality, from none through poor to good.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;

public enum NetworkQuality
{
    None,
    Poor,
    Good
}
