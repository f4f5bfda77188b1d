/// <summary>The fields of an arena search (Server.PostSearchArena).</summary>
public class SearchArenasData
{
    public int Page = 1;
    public string[] Tags;
    public string SortOrder = "alphanumeric";
    public string Status = "published";
    public string TimePeriod = "allTimeFilterString";
    public string SearchString = string.Empty;
}
