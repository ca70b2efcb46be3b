/*
 * Members that the program's files call and that .NET Framework 4.8 lacks, filled as C# 14
 * extension members so the calling lines stay as they are.
 */
internal enum HighDpiMode { SystemAware }

internal static class Net48Compat
{
    extension(Application)
    {
        // net48 takes its DPI awareness from the app manifest and Mono has none to set, so this does nothing.
        public static bool SetHighDpiMode(HighDpiMode highDpiMode) => false;
    }

    extension(FolderBrowserDialog dialog)
    {
        // net48's folder dialog has no title of its own and always shows Description inside it.
        public bool UseDescriptionForTitle { set { } }
    }

    extension(string value)
    {
        // net48 has Split(char[], StringSplitOptions) only.
        public string[] Split(char separator, StringSplitOptions options) => value.Split([separator], options);
    }
}
