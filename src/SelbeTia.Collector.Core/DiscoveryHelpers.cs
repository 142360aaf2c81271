/*
 * Builds DiscoveredGame records for the install sources, picks the first usable string, and folds
 * candidates into one map keyed by full install path. On a path collision, MergeGame keeps the
 * record with the higher store/method score, breaks ties on evidence count, and always unions the
 * evidence and related directories.
 */
namespace SelbeTia.Collector.Core;

internal static class DiscoveryHelpers
{
    /// <summary>
    /// Passes its arguments straight to the DiscoveredGame constructor; paths are normalised and
    /// duplicates removed only in MergeGame.
    /// </summary>
    public static DiscoveredGame CreateGame(
        string displayName,
        string installPath,
        string store,
        string discoveryMethod,
        IReadOnlyList<string> evidencePaths,
        IReadOnlyList<string> relatedDirectories)
    {
        return new DiscoveredGame(
            displayName,
            installPath,
            store,
            discoveryMethod,
            evidencePaths,
            relatedDirectories);
    }

    /// <summary>
    /// The caller's dictionary decides how keys compare; WindowsGameLocator passes an
    /// OrdinalIgnoreCase one, so paths that differ only in case become one entry.
    /// </summary>
    public static void MergeGame(IDictionary<string, DiscoveredGame> discovered, DiscoveredGame candidate)
    {
        // GetFullPath makes the key absolute and resolves separators and dot segments, so two
        // sources that spell the same folder differently land on one key.
        var normalizedPath = Path.GetFullPath(candidate.InstallPath);
        if (discovered.TryGetValue(normalizedPath, out var existing))
        {
            // Example: an existing uninstall-key entry (700) meets a Steam vdf candidate (1000);
            // the Steam record wins with its name and store, and its evidence lists the registry
            // key first, then the Steam files.
            var winner = IsHigherPriority(candidate, existing) ? candidate : existing;
            discovered[normalizedPath] = winner with
            {
                InstallPath = normalizedPath,
                EvidencePaths = existing.EvidencePaths
                    .Concat(candidate.EvidencePaths)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray(),
                RelatedDirectories = existing.RelatedDirectories
                    .Concat(candidate.RelatedDirectories)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray()
            };
            return;
        }

        // A path seen for the first time still gets the normalised key and has duplicates removed
        // from its own lists, so every stored record has the same shape.
        discovered[normalizedPath] = candidate with
        {
            InstallPath = normalizedPath,
            EvidencePaths = candidate.EvidencePaths
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray(),
            RelatedDirectories = candidate.RelatedDirectories
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray()
        };
    }

    /// <summary>
    /// Returns the first value that is not null, empty or whitespace, untrimmed; returns null when
    /// no value qualifies or none is passed.
    /// </summary>
    public static string? FirstNonEmpty(params string?[] values)
    {
        return values.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x));
    }

    private static bool IsHigherPriority(DiscoveredGame candidate, DiscoveredGame existing)
    {
        var candidateScore = GetPriorityScore(candidate);
        var existingScore = GetPriorityScore(existing);
        if (candidateScore != existingScore)
        {
            return candidateScore > existingScore;
        }

        // Equal scores fall back to evidence count; on a further tie the strict comparison keeps
        // the existing record, so the earlier source wins.
        return candidate.EvidencePaths.Count > existing.EvidencePaths.Count;
    }

    private static int GetPriorityScore(DiscoveredGame game)
    {
        // Store and method are compared case-sensitively; any unlisted pair, including a listed
        // store with another method, scores 500 and loses to every listed pair.
        return game.Store switch
        {
            "steam" when game.DiscoveryMethod == "vdf" => 1000,
            "epic" when game.DiscoveryMethod == "manifest" => 950,
            "epic" when game.DiscoveryMethod == "launcher-installed" => 940,
            "gog" when game.DiscoveryMethod == "registry" => 920,
            "ea-app" when game.DiscoveryMethod == "launcher-state" => 900,
            "ubisoft" when game.DiscoveryMethod == "launcher-registry" => 890,
            "battle.net" when game.DiscoveryMethod == "product-db" => 880,
            "ea-app" when game.DiscoveryMethod == "registry" => 860,
            "battle.net" when game.DiscoveryMethod == "registry" => 850,
            "ubisoft" when game.DiscoveryMethod == "uninstall-fallback" => 840,
            "registry" when game.DiscoveryMethod == "uninstall-key" => 700,
            "manual" when game.DiscoveryMethod == "extra-root" => 600,
            _ => 500
        };
    }
}
