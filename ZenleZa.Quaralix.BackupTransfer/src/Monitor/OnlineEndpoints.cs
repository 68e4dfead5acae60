/*
 * Supplies the web help address, optionally overridden by a key=value file in the user's local
 * application data. A lazily created process-wide instance reads the file once at construction;
 * WebHelp then picks the file's value, or one of two built-in addresses depending on whether the
 * file existed.
 */
using System.IO;
using System.Collections.Generic;
using System;
using System.Windows.Forms;

namespace ZenleZa.Quaralix.BackupTransfer.Monitor
{
    internal class OnlineEndpoints : IOnlineEndpoints
    {
        public static IOnlineEndpoints Instance
        {
            get
            {
                // Double-checked locking: the volatile field lets the unlocked read see a fully
                // built instance, and the second check inside the lock keeps two threads from both
                // creating one.
                if (s_instance == null)
                {
                    lock (s_lock)
                    {
                        if (s_instance == null)
                        {
                            s_instance = new OnlineEndpoints(
                                Path.Combine(
                                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"ZenleZa\InsLauncherNet"),
                                    "endpoints.txt"));
                        }
                    }
                }

                return s_instance;
            }
        }

        public string WebHelp
        {
            get
            {
                // A null map means no file existed. A file that exists but is empty, unreadable or
                // lacks a WebHelp line still yields an empty map, so it selects the second
                // built-in address rather than the first.
                if (_replacedEndpoints != null)
                {
                    if (_replacedEndpoints.ContainsKey("WebHelp"))
                    {
                        return _replacedEndpoints["WebHelp"];
                    }
                    else
                    {
                        return "https://helptest.cloud.example";
                    }
                }
                else
                {
                    return "https://help.cloud.example";
                }
            }
        }

        private OnlineEndpoints(string endpointsFilePath)
        {
            _replacedEndpoints = null;

            if (File.Exists(endpointsFilePath))
            {
                _replacedEndpoints = LoadEndpoints(endpointsFilePath);
            }
        }

        private static Dictionary<string, string> LoadEndpoints(string endpointsFilePath)
        {
            var result = new Dictionary<string, string>();

            // Any I/O or read error is swallowed, returning whatever lines were parsed before it.
            try
            {
                using (var fs = File.Open(endpointsFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var streamReader = new StreamReader(fs))
                    {
                        string line = null;
                        while ((line = streamReader.ReadLine()) != null)
                        {
                            // "WebHelp=a=b" keeps "a=b". Keys are not trimmed, so " WebHelp"
                            // does not match. A later duplicate key wins.
                            var splits = line.Split(new[] { '=' }, 2);

                            // Lines without '=', including blank ones, are skipped; only the value
                            // side is trimmed.
                            if (splits.Length < 2)
                            {
                                continue;
                            }

                            result[splits[0]] = splits[1].Trim();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        private readonly Dictionary<string, string> _replacedEndpoints;

        private static readonly object s_lock = new object();
        private static volatile IOnlineEndpoints s_instance;
    }
}
