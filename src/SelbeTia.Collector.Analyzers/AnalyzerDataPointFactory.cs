/*
 * Builds the observed data point that every analyzer here returns. It stamps the point with the
 * current UTC time and the game's display name, and attaches one file evidence entry whose note
 * records the game's store, its discovery method, and the analyzer and heuristic that produced it.
 */
using SelbeTia.Collector.Core;
using SelbeTia.Contracts;

namespace SelbeTia.Collector.Analyzers;

internal static class AnalyzerDataPointFactory
{
    public static ObservedDataPointDto Create(
        DiscoveredGame game,
        string analyzer,
        string heuristic,
        string category,
        string key,
        string value,
        decimal confidence,
        string path,
        string? libraryName = null,
        string? version = null)
    {
        // The value goes into the extra position as well only when category is "Engine"; every
        // other category passes null there. The version fills both the data point and its
        // evidence.
        return new ObservedDataPointDto(
            category,
            key,
            value,
            confidence,
            game.DisplayName,
            version,
            category == "Engine" ? value : null,
            libraryName,
            DateTimeOffset.UtcNow,
            [
                new EvidenceDto("file", path, null, version, $"locator:{game.Store}; discovery:{game.DiscoveryMethod}; analyzer:{analyzer}; heuristic:{heuristic}"),
            ]);
    }
}
