namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>The names in Outlook's object model that the importer looks up by number.</summary>
    public static class StringResources
    {
        private static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
        {
            [18822] = "Folders",
            [20325] = "GetFirst",
            [20328] = "Sort",
            [20333] = "[Start]",
            [20367] = "Location"
        };

        public static string GetString(int id)
        {
            return Strings[id];
        }
    }
}
