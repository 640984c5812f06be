namespace ClientPlugins.Timelines.OutlookCalendar;

/// <summary>The names of the category groups of an Outlook calendar source timeline.</summary>
public class OutlookCalendarSourceGroupingRules
{
    public OutlookCalendarSourceGroupingRules(string allCategoriesName, string otherCategoriesName, string noCategoryName)
    {
        AllCategoriesName = allCategoriesName;
        OtherCategoriesName = otherCategoriesName;
        NoCategoryName = noCategoryName;
    }

    public string AllCategoriesName { get; }

    public string OtherCategoriesName { get; }

    public string NoCategoryName { get; }
}
