/*
 * Tracks the app version across launches: Init reads the version saved on the previous run, saves
 * the current one, and wraps both in a VersionInfo that every public query forwards to. Init must
 * run before any query, since versionInfo stays null until then.
 */
using UnityEngine;
using Utilities;

using System;
using Meldaren.Controllers;

namespace Meldaren.Models
{
    public class VersionModel : MonoBehaviour, IModel
    {
        private VersionInfo versionInfo;

        public void Init(
            Action<IModel> OnInitCompleted,
            Action<IModel, string> OnInitFailed
        )
        {
            // Yields an empty string when no version was saved yet, such as on first launch, and
            // that empty value goes to VersionInfo as the previous version.
            string previousVersion = PlayerPrefs.GetString(Constants.VERSION, string.Empty);
            string currentVersion = Application.version;

            // Saved before comparing, so the next launch sees this run's version as the previous
            // one.
            PlayerPrefs.SetString(Constants.VERSION, currentVersion);
            PlayerPrefs.Save();

            versionInfo = new VersionInfo(previousVersion, currentVersion);
            versionInfo.LogStatus();

            // When VersionInfo reports a major upgrade from 2 to 3, the FORCE_REGISTER flag is
            // set; nothing here clears it afterwards.
            if (versionInfo.IsMajorUpgrade(2, 3))
            {
                PlayerPrefs.SetString(Constants.FORCE_REGISTER, "true");
            }

            // This second save persists the flag written above.
            PlayerPrefs.Save();
            OnInitCompleted?.Invoke(this);
        }

        public bool IsMajorUpgrade()
        {
            return this.versionInfo.IsMajorUpgrade();
        }

        public bool IsMinorUpgrade()
        {
            return this.versionInfo.IsMinorUpgrade();
        }

        public bool IsBuildUpgrade()
        {
            return this.versionInfo.IsBuildUpgrade();
        }

        public bool IsRevisionUpgrade()
        {
            return this.versionInfo.IsRevisionUpgrade();
        }

        public bool IsFreshInstall() 
        {
            return this.versionInfo.IsFreshInstall();
        }

        public bool IsMajorUpgrade(int from, int to)
        {
            return this.versionInfo.IsMajorUpgrade(from, to);
        }

        public Version GetPrevious()
        {
            return this.versionInfo.Previous();
        }

        public Version GetCurrent()
        {
            return this.versionInfo.Current();
        }
    }
}
