// Stand-in for Unity's UnityEngine.Networking transport: where a request really goes. The setting MELDAREN_HOSTS
// (e.g. "https://a.example=http://127.0.0.1:5080,https://b.example=http://127.0.0.1:5080") maps each origin the
// game names to an origin on this machine; loopback and file:// URLs are used as they are; any other host is
// unreachable, as it would be offline.
using System;
using System.Collections.Generic;
using System.Net;

namespace UnityEngine.Networking
{
    internal static class HostMap
    {
        public const string Setting = "MELDAREN_HOSTS";

        // The URL to fetch for the one the game named, or null when its host is not reachable from here.
        public static Uri Resolve(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                return null;
            if (uri.IsFile || uri.IsLoopback)
                return uri;

            string origin = uri.GetLeftPart(UriPartial.Authority);
            foreach (KeyValuePair<string, string> pair in ReadMap())
            {
                if (!string.Equals(pair.Key, origin, StringComparison.OrdinalIgnoreCase))
                    continue;
                string target = pair.Value.TrimEnd('/');
                return new Uri(target + uri.PathAndQuery);
            }
            return null;
        }

        private static Dictionary<string, string> ReadMap()
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string setting = Environment.GetEnvironmentVariable(Setting);
            if (string.IsNullOrWhiteSpace(setting))
                return map;
            foreach (string entry in setting.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq <= 0)
                    continue;
                string from = entry.Substring(0, eq).Trim();
                string to = entry.Substring(eq + 1).Trim();
                if (Uri.TryCreate(from, UriKind.Absolute, out Uri fromUri) && Uri.TryCreate(to, UriKind.Absolute, out _))
                    map[fromUri.GetLeftPart(UriPartial.Authority)] = to;
            }
            return map;
        }
    }
}
