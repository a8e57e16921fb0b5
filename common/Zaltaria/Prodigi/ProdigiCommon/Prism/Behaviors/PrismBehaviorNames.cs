/*
 * Key string for the region behavior that disposes views once they leave their region.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.Prism.Behaviors;

public static class PrismBehaviorNames
{
    public const string DISPOSE_CLOSED_VIEWS_BEHAVIOR_NAME = "DisposeClosedViews";
}
