/// <summary>
/// Holds four values for one item: a title, a record, a status and a description. Each is read and
/// replaced only through its paired get and set methods, which do no checks.
/// </summary>
internal sealed class ItemDetails
{
    private string title;
    private ItemRecord record;
    private ItemStatus status;
    private string description;

    /// <summary>
    /// Title and description stay null until their setters run.
    /// </summary>
    public ItemDetails()
    {
    }

    public string GetTitle()
    {
        return title;
    }

    public void SetTitle(string value)
    {
        title = value;
    }

    public ItemRecord GetRecord()
    {
        return record;
    }

    public void SetRecord(ItemRecord value)
    {
        record = value;
    }

    public ItemStatus GetStatus()
    {
        return status;
    }

    public void SetStatus(ItemStatus value)
    {
        status = value;
    }

    public string GetDescription()
    {
        return description;
    }

    public void SetDescription(string value)
    {
        description = value;
    }
}
