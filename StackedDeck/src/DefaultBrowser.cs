/*
 * Launches a URL in the browser registered as the HTTP open command. It reads that command from
 * the registry, trims it to the executable path, and starts that executable with the quoted URL as
 * its argument.
 */
using Microsoft.Win32;
using System;

namespace StackedDeck
{
    public class DefaultBrowser
    {
        public static void Open(String Url)
        {
            var browserPath = "";
            RegistryKey rk = null;

            try
            {
                // Get the path to the default browser
                rk = Registry.ClassesRoot.OpenSubKey("HTTP\\shell\\open\\command", false);
                //get default browser path
                browserPath = rk.GetValue(null).ToString().ToLower().Replace("\"", "");
                // For example, "c:\b\b.exe" -- "%1" becomes c:\b\b.exe -- %1 once lowered and
                // unquoted, then is cut just after its last .exe.
                if (!browserPath.EndsWith("exe"))
                {
                    //get rid of everything after the ".exe"
                    browserPath = browserPath.Substring(0, browserPath.LastIndexOf(".exe") + 4);
                }

                String argument = Url == null ? null : "\"" + Url.Replace("\"", "%22") + "\"";
                System.Diagnostics.Process.Start(browserPath, argument);
            }
            finally
            {
                if (rk != null) rk.Close();
            }
        }
    }
}
