namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class AuthenticationConstants
    {
        /// <summary>
        /// The Microsoft Azure client ID of the application.
        /// </summary>
        public const string ClientId = "YOUR_CLIENT_ID";

        public const string ReplyUri = "http://localhost";

        /// <summary>
        /// The offline_access scope is what lets sign-in return a refresh token for silent renewal.
        /// </summary>
        public static string[] GraphScopes =
        {
            "user.read",
            "offline_access",
            "mail.read",
            "calendars.read",
        };
    }
}
