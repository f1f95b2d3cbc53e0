// Stand-in for the device's share sheet: it prints what it was given and keeps the last share.
using System;

namespace Services
{
    /// <summary>
    /// Hands a file and a text to the device's share sheet.
    /// </summary>
    public static class ShareSheet
    {
        public static string LastFile { get; private set; }

        public static string LastText { get; private set; }

        public static void Share(string filePath, string text)
        {
            LastFile = filePath;
            LastText = text;
            Console.WriteLine("Share: " + filePath + " \"" + text + "\"");
        }
    }
}
