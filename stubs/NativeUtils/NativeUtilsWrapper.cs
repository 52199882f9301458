// Stand-in for the game's native utilities plug-in (NativeUtilsWrapper), which asks the phone's OS.
using System.IO;
using UnityEngine;

namespace Utilities
{
    // The device questions the home screens ask (is the sound up? is the storage nearly full?). On a phone the native
    // plug-in answers them; in this player the machine does: the free space of the disk that holds the game's data.
    // The machine's output volume can't be read from here, so the volume is reported as full, as off a phone.
    public class NativeUtilsWrapper : MonoBehaviour
    {
        private DriveInfo dataDrive;

        public void Setup()
        {
            dataDrive = new DriveInfo(Path.GetFullPath(Application.persistentDataPath));
        }

        public float GetVolumeLevel()
        {
            return 1f;
        }

        // Free megabytes of the data disk; -1 when it can't be told.
        public long GetFreeSpaceMB()
        {
            if (dataDrive == null)
                Setup();

            return dataDrive.IsReady ? dataDrive.AvailableFreeSpace / (1024 * 1024) : -1;
        }
    }
}
