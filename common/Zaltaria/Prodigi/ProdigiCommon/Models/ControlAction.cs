namespace Zaltaria.Prodigi.ProdigiCommon.Models;

public enum ControlAction
{
    None,
    Next,
    Previous
}
