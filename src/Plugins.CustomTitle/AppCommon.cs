namespace Plugins.CustomTitle;

public static class AppCommon
{
    public static class FileNames
    {
        /// <summary>The common rules file, beside the plug-in's assembly.</summary>
        public const string RuleFilename = "CustomTitleRules.txt";

        /// <summary>The user's rules file, in the plug-in's content folder.</summary>
        public const string BoxFileName = "CustomTitle.txt";
    }
}
