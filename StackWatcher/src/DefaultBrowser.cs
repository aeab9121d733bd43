using System;
using System.Linq;
using Microsoft.Win32;
using System.Diagnostics;

namespace StackWatcher
{
    /// <summary>
    /// Represents the user's default web browser
    /// </summary>
    public class DefaultBrowser
    {
        public static void Open(string Url)
        {
            string key = null;
            RegistryKey registryKey = null;

            try
            {
                // Get http handler info from the registry
                registryKey = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false);
                // Quotes are stripped and the text lowercased, so a command like C:\Browser\b.exe
                // -url %1 in quotes becomes a plain path followed by its arguments.
                key = registryKey.GetValue(null).ToString().ToLower().Replace("\"", "");

                // If the handler is an .exe, nothing special needs to be done
                if (!key.EndsWith("exe"))
                {
                    // Get rid of everything after the ".exe"
                    key = key.Substring(0, key.LastIndexOf(".exe") + 4);
                }

                // Launch the browser with the url passed as a single quoted argument
                string argument = Url == null ? Url : "\"" + Url.Replace("\"", "%22") + "\"";
                Process.Start(key, argument);
            }
            finally
            {
                // Cleanup (if the registryKey wasn't initialized, Close() will throw a NullReferenceException)
                if (registryKey != null) registryKey.Close();
            }
        }


    }
}
