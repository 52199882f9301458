using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Technical metrics for API observability and debugging
/// </summary>
public class TelemetryMetrics
{
    /// <summary>
    /// Capture API call telemetry
    /// </summary>
    public void LogApiTelemetry(UnityWebRequest request, int durationMs)
    {
    }

    /// <summary>
    /// Truncate string to max length
    /// </summary>
    private string TruncateString(string value, int maxLength)
    {
        if (string.IsNullOrEmpty(value)) return value;
        // Null or empty input is returned unchanged. Longer text is cut to the first maxLength
        // characters, so "abcdef" with 3 gives "abc".
        return value.Length <= maxLength ? value : value.Substring(0, maxLength);
    }

    private void Log(string message)
    {
        Debug.Log($"[Analytics.Telemetry] {message}");
    }
}
