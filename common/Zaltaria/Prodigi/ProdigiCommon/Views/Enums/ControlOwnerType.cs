/*
 * Tells whether a control sits in a title bar or on a page.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.Views.Enums;

public enum ControlOwnerType
{
    TitleBar,
    Page
}
