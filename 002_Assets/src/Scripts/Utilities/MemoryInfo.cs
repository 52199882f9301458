/*
 * Reports system RAM in gigabytes and logs it, so 2048 MB gives 2.0 GB. IsBelowMinimum is true at
 * or below 2.4 GB.
 */
using UnityEngine;

public static class MemoryInfo 
{
    public static float GetMemorySizeGB()
    {
        int sysMemSizeInMB = SystemInfo.systemMemorySize;
        float memSizeInGB = ( float )sysMemSizeInMB / 1024f;

        Debug.Log( $"System memory is {memSizeInGB} GB" );

        return memSizeInGB;
    }


    public static bool IsBelowMinimum()
    {
        return GetMemorySizeGB() <= memoryThresholdGB;
    }


    static float memoryThresholdGB = 2.4f;
}
