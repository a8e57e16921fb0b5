namespace Zaltaria.Prodigi.Common.Helpers;

public static class ResourcesStrings
{
    public const string FeedbackEmailSubject = "Feedback report";
    public const string AutomaticFeedbackEmailSubject = "Automatic feedback report";
}
