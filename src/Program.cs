/*
 * Reads a semicolon-separated variable from the user or machine environment registry key without
 * expanding it, and expands each entry separately for checking. The third argument picks the
 * output: entries whose paths are missing, repeated entries, or, for any other value, a rebuilt
 * list. The rebuilt list keeps the first occurrence of each existing entry in its stored form. Any
 * argument count other than three prints usage instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace ext_env
{
    static class Program
    {
        /// <summary>
        /// Only the exact, case-sensitive "USER" selects the current user's key. Any other first
        /// argument, not just "MACHINE", falls through to the machine-wide key, and both keys open
        /// read-only.
        /// </summary>
        private static RegistryKey GetRegistryTarget(string target)
        {
            switch (target)
            {
                case "USER":
                    return Registry.CurrentUser.OpenSubKey("Environment\\");
                default:
                    return Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment\\");
            }
        }

        // An expanded entry may hold several paths when its variable does; it exists only if
        // each of them names a file or folder.
        private static bool AllPathsExist(string expandedEntry)
        {
            return expandedEntry.Split(';').All(path => Directory.Exists(path) || File.Exists(path));
        }

        static void Main(string[] args)
        {
            if (args.Length == 3)
            {
                RegistryKey registry = GetRegistryTarget(args[0]);
                string name = args[1];
                string mode = args[2];
                // DoNotExpandEnvironmentNames keeps %VAR% references as stored, so printed and
                // rebuilt entries keep their variables. A missing value defaults to "", which
                // splits into one empty entry that every mode skips.
                string[] entries         = ((String)registry.GetValue(name, "", RegistryValueOptions.DoNotExpandEnvironmentNames)).Split(';');
                // Each stored entry expanded on its own, used only for existence and duplicate
                // checks; index i in both arrays is the same entry, even when a variable holds
                // several paths.
                string[] expandedEntries = entries.Select(Environment.ExpandEnvironmentVariables).ToArray();
                switch (mode)
                {
                    case "BROKEN":
                        HashSet<String> seenBroken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < entries.Length && i < expandedEntries.Length; i++)
                        {
                            // Empty entries from ";;" or a trailing ";" are not reported. Each
                            // broken entry prints once, with repeats matched case-insensitively on
                            // the unexpanded text.
                            if (!AllPathsExist(expandedEntries[i]) && expandedEntries[i] != "")
                            {
                                if (seenBroken.Add(entries[i]))
                                {
                                    Console.WriteLine(entries[i]);
                                }
                            }
                        }
                        break;
                    case "DUPLICATES":
                        HashSet<String> seenDuplicates = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < entries.Length && i < expandedEntries.Length; i++)
                        {
                            // Duplicates compare expanded text, ignoring case, so "%SystemRoot%" and "C:\Windows"
                            // collide; every repeat after the first is printed.
                            if (expandedEntries[i] != "" && !seenDuplicates.Add(expandedEntries[i]))
                            {
                                Console.WriteLine(entries[i]);
                            }
                        }
                        break;
                    default:
                        HashSet<String> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        StringBuilder output = new StringBuilder();
                        for (int i = 0; i < entries.Length && i < expandedEntries.Length; i++)
                        {
                            // Duplicates are matched on expanded text, so the first occurrence
                            // wins: with "C:\A;%X%;c:\a" and all paths existing, the output is
                            // "C:\A;%X%".
                            if (expandedEntries[i] != "" && seen.Add(expandedEntries[i]))
                            {
                                if (AllPathsExist(expandedEntries[i]))
                                {
                                    output.Append(entries[i] + ";");
                                }
                            }
                        }
                        if (output.Length > 0)
                        {
                            // Drops the separator appended after the last kept entry, so
                            // "C:\A;C:\B;" becomes "C:\A;C:\B".
                            output.Length--;
                        }
                        // Write rather than WriteLine, so no newline follows the list.
                        Console.Write(output.ToString());
                        break;
                }
                registry.Close();
            }
            else
            {
                Console.WriteLine("ext-env.exe {USER | MACHINE} <name> {BROKEN | DUPLICATES | OPTIMIZE}");
            }
        }
    }
}
