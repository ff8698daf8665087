/*
 * Expands the Burn [ProgramFilesFolder] token in a path into the real Program Files folder plus a
 * backslash. Strings without the token come back unchanged.
 */
using System;

namespace SELVEREN.Installation
{
    public class BurnHelper
    {
        private const string ProgramFilesFolder = "[ProgramFilesFolder]";

        public static string InflateBuiltInVariables(string value)
        {
            if (value.Contains(ProgramFilesFolder))
            {
                // On a 64-bit OS the token maps to the 32-bit folder, so [ProgramFilesFolder]App
                // becomes the x86 Program Files path followed by \App.
                if (Environment.Is64BitOperatingSystem)
                {
                    return value.Replace(ProgramFilesFolder, $"{Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)}\\");
                }
                return value.Replace(ProgramFilesFolder, $"{Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)}\\");
            }
            return value;
        }
    }
}
