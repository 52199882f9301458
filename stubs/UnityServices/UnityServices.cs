// Stand-in for Unity Gaming Services (Unity.Services.Core, .Core.Environments, .UserReporting, .Analytics):
// initialising records the chosen environment and succeeds (there is no cloud to reach); a user report is
// collected and, when sent, written to the log in full, then reported as sent.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Services.Core
{
    public class InitializationOptions
    {
        internal readonly Dictionary<string, string> values = new Dictionary<string, string>();
    }

    public static class UnityServices
    {
        public static Task InitializeAsync(InitializationOptions options = null)
        {
            string environment = null;
            options?.values.TryGetValue(Environments.EnvironmentsOptionsExtensions.EnvironmentNameKey, out environment);
            Debug.Log("[UnityServices] initialised, environment " + (environment ?? "production"));
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Core.Environments
{
    public static class EnvironmentsOptionsExtensions
    {
        internal const string EnvironmentNameKey = "com.unity.services.core.environment-name";

        public static InitializationOptions SetEnvironmentName(this InitializationOptions self, string environmentName)
        {
            self.values[EnvironmentNameKey] = environmentName;
            return self;
        }
    }
}

namespace Unity.Services.UserReporting
{
    public interface IUserReporting
    {
        void CreateNewUserReport(Action onReportCreated);
        void SetReportSummary(string summary);
        void SetReportDescription(string description);
        void AddMetadata(string name, string value);
        void AddDimensionValue(string dimension, string value);
        void AddAttachmentToReport(string name, string filename, byte[] content, string contentType);
        void SendUserReport(Action<float> progressUpdate, Action<bool> result);
    }

    public static class UserReportingService
    {
        static readonly IUserReporting instance = new LoggedUserReporting();

        public static IUserReporting Instance { get { return instance; } }
    }

    // Metadata, dimensions and attachments given before or after CreateNewUserReport all go into the next report.
    internal sealed class LoggedUserReporting : IUserReporting
    {
        string summary, description;
        readonly List<KeyValuePair<string, string>> metadata = new List<KeyValuePair<string, string>>();
        readonly List<KeyValuePair<string, string>> dimensions = new List<KeyValuePair<string, string>>();
        readonly List<string> attachments = new List<string>();

        public void CreateNewUserReport(Action onReportCreated)
        {
            summary = null;
            description = null;
            onReportCreated?.Invoke();
        }

        public void SetReportSummary(string value) { summary = value; }
        public void SetReportDescription(string value) { description = value; }
        public void AddMetadata(string name, string value) { metadata.Add(new KeyValuePair<string, string>(name, value)); }
        public void AddDimensionValue(string dimension, string value) { dimensions.Add(new KeyValuePair<string, string>(dimension, value)); }

        public void AddAttachmentToReport(string name, string filename, byte[] content, string contentType)
        {
            // Only a line describing the attachment is kept and its bytes are dropped, whereas the
            // real service uploads them with the report.
            attachments.Add(name + " (" + filename + ", " + contentType + ", " + (content?.Length ?? 0) + " bytes)");
        }

        public void SendUserReport(Action<float> progressUpdate, Action<bool> result)
        {
            var report = new StringBuilder("[UserReporting] report\n");
            report.Append("  summary: ").Append(summary).Append('\n');
            report.Append("  description: ").Append(description).Append('\n');
            foreach (var m in metadata) report.Append("  metadata ").Append(m.Key).Append(": ").Append(m.Value).Append('\n');
            foreach (var d in dimensions) report.Append("  dimension ").Append(d.Key).Append(": ").Append(d.Value).Append('\n');
            foreach (var a in attachments) report.Append("  attachment ").Append(a).Append('\n');
            Debug.Log(report.ToString().TrimEnd('\n'));
            metadata.Clear();
            dimensions.Clear();
            attachments.Clear();
            summary = description = null;
            // Progress is reported once, as complete; the real service reports progress during the
            // upload.
            progressUpdate?.Invoke(1f);
            result?.Invoke(true);
        }
    }
}

// Named in a `using` only (its types are used only under UNITY_ANALYTICS, which this build doesn't define).
namespace Unity.Services.Analytics
{
    internal static class NamespaceMarker
    {
    }
}
