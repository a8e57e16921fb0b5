namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Ocr;

public sealed class RanOcrAsynchronouslyEvent : CrossApplicationEvent;

public sealed class RunOcrAsynchronouslyEvent : CrossApplicationEvent;

public sealed class ClearOrcQueueEvent : CrossApplicationEvent;
