namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>The numbers looked up by id: from id 3 on, the red, green and blue components of Outlook's category colours (OlCategoryColor).</summary>
    public static class ConstantValues
    {
        private const int FirstId = 3;

        private static readonly int[] Values =
        {
            0, 242, 241, 237, 231, 72, 86, 249, 142, 61, 250, 198, 118, 255, 234, 40, 74, 182, 63, 64, 189, 149,
            133, 154, 82, 50, 103, 184, 97, 177, 163, 78, 120, 176, 88, 110, 124, 196, 140, 52, 175, 30, 37,
            79, 13, 171, 123, 22, 153, 148, 26, 45, 18, 122, 104, 83, 101, 44, 33, 58, 135, 76, 42, 116, 121, 28
        };

        public static int GetInt(int id)
        {
            return Values[id - FirstId];
        }
    }
}
