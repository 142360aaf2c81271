/*
 * Decides whether a game needs scanning again by comparing its last saved submission state with
 * the current fingerprint, submission target and collector package. It also merges new per-game
 * state into the state document. Checks run in a fixed order, so the reason names the first
 * difference found.
 */
namespace SelbeTia.Collector.Core;

public static class CollectorScanPlanner
{
    public static CollectorScanDecision ShouldScan(
        CollectorGameState? priorState,
        string fingerprint,
        CollectorRuntimeMetadata metadata,
        string baseUrl,
        string submitterKey,
        bool fullRescan)
    {
        if (fullRescan)
        {
            return new CollectorScanDecision(true, "full rescan requested");
        }

        if (priorState is null)
        {
            return new CollectorScanDecision(true, "no prior submission state");
        }

        // The base URL is compared case-insensitively, but the submitter key must match exactly.
        if (!string.Equals(priorState.BaseUrl, baseUrl, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(priorState.SubmitterKey, submitterKey, StringComparison.Ordinal))
        {
            return new CollectorScanDecision(true, "submission target changed");
        }

        if (!string.Equals(priorState.Fingerprint, fingerprint, StringComparison.Ordinal))
        {
            return new CollectorScanDecision(true, "game files changed");
        }

        // A different package hash means a different collector build, so even an unchanged game is
        // scanned again.
        if (!string.Equals(priorState.CollectorPackageSha256, metadata.PackageSha256, StringComparison.OrdinalIgnoreCase))
        {
            return new CollectorScanDecision(true, "collector package changed");
        }

        return new CollectorScanDecision(false, "unchanged since last successful submission");
    }

    /// <summary>
    /// Removes every entry with the same install path (compared case-insensitively) and adds the
    /// new one, so each path ends up with one entry. Entries are sorted by install path.
    /// </summary>
    public static CollectorStateDocument UpdateState(CollectorStateDocument document, CollectorGameState gameState)
    {
        return new CollectorStateDocument(
            document.Games
                .Where(x => !string.Equals(x.InstallPath, gameState.InstallPath, StringComparison.OrdinalIgnoreCase))
                .Concat([gameState])
                .OrderBy(x => x.InstallPath, StringComparer.OrdinalIgnoreCase)
                .ToArray());
    }
}
