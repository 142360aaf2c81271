/*
 * Decides, from a server policy plus the collector's own version and protocol, whether submitting
 * or scanning should be blocked, warned about or allowed. Submission is strict: a protocol
 * mismatch or a version below the minimum blocks it. A version below the recommended one blocks
 * non-interactive runs and switches interactive runs to a preview scan. Scanning is never blocked,
 * only warned about. With no policy, everything is allowed. Blank or unparseable versions count as
 * not older, so they never trigger the update paths.
 */
using SelbeTia.Contracts;

namespace SelbeTia.Collector.Core;

public static class CollectorPolicyEvaluator
{
    /// <summary>
    /// Checks run in a fixed order and the first match wins. For example, with version 1.2.0,
    /// minimum 1.1.0 and recommended 1.3.0, an interactive run gets a preview scan and a
    /// non-interactive run is blocked.
    /// </summary>
    public static CollectorPolicyDecision EvaluateSubmission(
        CollectorRuntimeMetadata metadata,
        CollectorPolicyDto? policy,
        bool interactive)
    {
        if (policy is null)
        {
            return Allow();
        }

        if (!ProtocolMatches(metadata.ProtocolVersion, policy.RequiredProtocolVersion))
        {
            return new CollectorPolicyDecision(
                ShouldBlock: true,
                ShouldWarn: false,
                SwitchToPreviewScan: false,
                Message: BuildProtocolMismatchMessage(metadata.ProtocolVersion, policy));
        }

        if (IsOlderThan(metadata.Version, policy.MinimumAcceptedVersion))
        {
            return new CollectorPolicyDecision(
                ShouldBlock: true,
                ShouldWarn: false,
                SwitchToPreviewScan: false,
                Message: BuildMessage(metadata.Version, policy, "Collector update required before submission."));
        }

        // Reached only when the version is at least the minimum; if it is also not below the
        // recommended version, submission is allowed.
        if (!IsOlderThan(metadata.Version, policy.RecommendedVersion))
        {
            return Allow();
        }

        if (!interactive)
        {
            return new CollectorPolicyDecision(
                ShouldBlock: true,
                ShouldWarn: false,
                SwitchToPreviewScan: false,
                Message: BuildMessage(metadata.Version, policy, "Collector update required for non-interactive submission."));
        }

        return new CollectorPolicyDecision(
            ShouldBlock: false,
            ShouldWarn: false,
            SwitchToPreviewScan: true,
            Message: BuildMessage(metadata.Version, policy, "Collector update recommended before submission."));
    }

    public static CollectorPolicyDecision EvaluateScan(
        CollectorRuntimeMetadata metadata,
        CollectorPolicyDto? policy)
    {
        if (policy is null)
        {
            return Allow();
        }

        if (!ProtocolMatches(metadata.ProtocolVersion, policy.RequiredProtocolVersion))
        {
            return new CollectorPolicyDecision(
                ShouldBlock: false,
                ShouldWarn: true,
                SwitchToPreviewScan: false,
                Message: BuildProtocolMismatchMessage(metadata.ProtocolVersion, policy));
        }

        // Falling below either the minimum or the recommended version gives the same warning, and
        // the scan continues.
        if (!IsOlderThan(metadata.Version, policy.MinimumAcceptedVersion) &&
            !IsOlderThan(metadata.Version, policy.RecommendedVersion))
        {
            return Allow();
        }

        return new CollectorPolicyDecision(
            ShouldBlock: false,
            ShouldWarn: true,
            SwitchToPreviewScan: false,
            Message: BuildMessage(metadata.Version, policy, "Collector update recommended. Scan will continue."));
    }

    /// <summary>
    /// Versions compare numerically per component: "1.4.0-beta" against "1.10" compares 1.4.0 with
    /// 1.10, and since 4 &lt; 10 the result is true.
    /// </summary>
    public static bool IsOlderThan(string currentVersion, string? targetVersion)
    {
        if (string.IsNullOrWhiteSpace(targetVersion))
        {
            return false;
        }

        var current = ParseVersion(currentVersion);
        var target = ParseVersion(targetVersion);
        if (current is null || target is null)
        {
            return false;
        }

        return current < target;
    }

    private static Version? ParseVersion(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // Everything after the first hyphen is dropped, so "2.0.1-rc.3" parses as 2.0.1.
        // Version.TryParse needs two to four numeric parts, so a bare "2" gives null.
        var candidate = value.Split('-', 2)[0].Trim();
        return Version.TryParse(candidate, out var parsed)
            ? parsed
            : null;
    }

    private static CollectorPolicyDecision Allow()
    {
        return new CollectorPolicyDecision(
            ShouldBlock: false,
            ShouldWarn: false,
            SwitchToPreviewScan: false,
            Message: string.Empty);
    }

    private static bool ProtocolMatches(string collectorProtocolVersion, string? requiredProtocolVersion)
    {
        // A blank policy value falls back to the built-in protocol version, so the collector must
        // still match that default. The comparison is exact and case-sensitive after trimming.
        var required = string.IsNullOrWhiteSpace(requiredProtocolVersion) ? CollectorProtocolDefaults.Version : requiredProtocolVersion.Trim();
        return string.Equals(collectorProtocolVersion.Trim(), required, StringComparison.Ordinal);
    }

    private static string BuildProtocolMismatchMessage(string collectorProtocolVersion, CollectorPolicyDto policy)
    {
        // Shows the policy's raw RequiredProtocolVersion, which can be blank even when the default
        // was used for the comparison.
        var lines = new List<string>
        {
            $"Collector protocol mismatch. Collector protocol: {collectorProtocolVersion}. Required protocol: {policy.RequiredProtocolVersion}."
        };

        if (!string.IsNullOrWhiteSpace(policy.Message))
        {
            lines.Add(policy.Message.Trim());
        }

        if (!string.IsNullOrWhiteSpace(policy.DownloadUrl))
        {
            lines.Add($"Install/update script should target: {policy.DownloadUrl}.");
        }

        return string.Join(' ', lines);
    }

    private static string BuildMessage(
        string localVersion,
        CollectorPolicyDto policy,
        string header)
    {
        // The parts are joined with single spaces into one line of text.
        var lines = new List<string>
        {
            header,
            $"Current version: {localVersion}."
        };

        if (!string.IsNullOrWhiteSpace(policy.MinimumAcceptedVersion))
        {
            lines.Add($"Minimum accepted: {policy.MinimumAcceptedVersion}.");
        }

        if (!string.IsNullOrWhiteSpace(policy.RecommendedVersion))
        {
            lines.Add($"Recommended: {policy.RecommendedVersion}.");
        }

        if (!string.IsNullOrWhiteSpace(policy.Message))
        {
            lines.Add(policy.Message.Trim());
        }

        if (!string.IsNullOrWhiteSpace(policy.DownloadUrl))
        {
            lines.Add($"Install/update script should target: {policy.DownloadUrl}.");
        }

        return string.Join(' ', lines);
    }
}
