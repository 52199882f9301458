/*
 * Compares a previous and a current version string to classify an update as major, minor, build or
 * revision, or as a fresh install, and logs the outcome. Both strings are parsed once in the
 * constructor, and every check afterwards reads those two parsed values. An upgrade level counts
 * only when all higher components are equal, so the upgrade checks exclude each other, and each of
 * them also excludes a fresh install.
 */
using System;
using UnityEngine;

namespace Utilities
{
    public class VersionInfo
    {
        /// <summary>
        /// Prefixes every log line with "[VersionInfo]".
        /// </summary>
        private static readonly string TAG = "VersionInfo";
        
        private Version previousVersion;
        private Version currentVersion;
        
        public VersionInfo(string previous, string current)
        {
            // Version.TryParse leaves the field null for null or unparsable text, and
            // IsFreshInstall reads a null previous value as no earlier install.
            Version.TryParse(previous, out previousVersion);
            Version.TryParse(current, out currentVersion);
        }

        public bool IsMajorUpgrade()
        {
            return previousVersion != null && currentVersion != null && currentVersion.Major > previousVersion.Major;
        }

        /// <summary>
        /// E.g. 1.2 to 1.3 is a minor upgrade, while 1.9 to 2.0 counts as major instead, since
        /// Major differs.
        /// </summary>
        public bool IsMinorUpgrade()
        {
            return previousVersion != null && currentVersion != null && currentVersion.Major == previousVersion.Major && currentVersion.Minor > previousVersion.Minor;
        }

        /// <summary>
        /// Missing components parse as -1, so "1.2" to "1.2.3" is a build upgrade: Build -1 against
        /// 3.
        /// </summary>
        public bool IsBuildUpgrade()
        {
            return previousVersion != null && currentVersion != null && currentVersion.Major == previousVersion.Major && currentVersion.Minor == previousVersion.Minor && currentVersion.Build > previousVersion.Build;
        }

        public bool IsRevisionUpgrade()
        {
            return previousVersion != null && currentVersion != null && currentVersion.Major == previousVersion.Major && currentVersion.Minor == previousVersion.Minor && currentVersion.Build == previousVersion.Build && currentVersion.Revision > previousVersion.Revision;
        }

        /// <summary>
        /// True whenever the previous string did not parse, whatever the current one is.
        /// </summary>
        public bool IsFreshInstall()
        {
            return previousVersion == null;
        }

        /// <summary>
        /// Checks run from major down to revision, then fresh install; the final branch covers
        /// matching versions such as "1.4.0" to "1.4.0".
        /// </summary>
        public void LogStatus()
        {
            if (IsMajorUpgrade())
            {
                Debug.Log(string.Format("[{0}] Major upgrade {1} - {2}", TAG, previousVersion, currentVersion));
            }
            else if (IsMinorUpgrade())
            {
                Debug.Log(string.Format("[{0}] Minor upgrade {1} - {2}", TAG, previousVersion, currentVersion));
            }
            else if (IsBuildUpgrade())
            {
                Debug.Log(string.Format("[{0}] Build upgrade {1} - {2}", TAG, previousVersion, currentVersion));
            }
            else if (IsRevisionUpgrade())
            {
                Debug.Log(string.Format("[{0}] Revision upgrade {1} - {2}", TAG, previousVersion, currentVersion));
            }
            else if (IsFreshInstall())
            {
                Debug.Log(string.Format("[{0}] Fresh install {1}", TAG, currentVersion));
            }
            else
            {
                Debug.Log(string.Format("[{0}] Same version {1}", TAG, currentVersion));
            }
        }

        public Version Previous()
        {
            return previousVersion;
        }

        public Version Current()
        {
            return currentVersion;
        }

        /// <summary>
        /// Checks for one specific major jump: with from 1 and to 2, versions 1.9 then 2.0 give
        /// true, but 1.9 then 3.0 give false, and a null previous version gives false.
        /// </summary>
        public bool IsMajorUpgrade(int from, int to)
        {
            if (previousVersion == null)
            {
                return false;
            }
            
            return to > from && previousVersion.Major == from && currentVersion.Major == to;
        }
    }
}
