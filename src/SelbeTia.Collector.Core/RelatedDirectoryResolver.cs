/*
 * Finds existing per-user directories that probably belong to an installed game by joining name
 * candidates to standard user-data roots. Candidates are variants of the display name plus the
 * names of up to five executables at the top of the install folder. Each candidate is tried under
 * Saved Games, local, LocalLow and roaming app data, Documents\My Games and Documents itself, and
 * only paths that exist are returned, deduplicated without regard to case.
 */
namespace SelbeTia.Collector.Core;

public sealed class RelatedDirectoryResolver
{
    private readonly IKnownFolderResolver _knownFolderResolver;

    public RelatedDirectoryResolver(IKnownFolderResolver knownFolderResolver)
    {
        _knownFolderResolver = knownFolderResolver;
    }

    public IReadOnlyList<string> GetRelatedDirectories(string displayName, string installPath)
    {
        var candidates = BuildCandidates(displayName, installPath);
        var relatedDirectories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var root in new[]
        {
            _knownFolderResolver.GetPath(KnownFolderKind.SavedGames),
            _knownFolderResolver.GetPath(KnownFolderKind.LocalAppData),
            _knownFolderResolver.GetPath(KnownFolderKind.LocalLow),
            _knownFolderResolver.GetPath(KnownFolderKind.RoamingAppData),
        })
        {
            AddDirectories(root, candidates, relatedDirectories);
        }

        var documents = _knownFolderResolver.GetPath(KnownFolderKind.Documents);
        if (!string.IsNullOrWhiteSpace(documents))
        {
            // Documents is probed both through its My Games subfolder and directly, so a game
            // folder in either place is found.
            AddDirectories(Path.Combine(documents, "My Games"), candidates, relatedDirectories);
            AddDirectories(documents, candidates, relatedDirectories);
        }

        return [.. relatedDirectories];
    }

    private IReadOnlyList<string> BuildCandidates(string displayName, string installPath)
    {
        // Display-name variants: for example "Half-Life 2" gives "Half-Life 2", "Half-Life2" and
        // "HalfLife 2", and the case-insensitive set drops any repeats.
        var items = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            displayName.Trim(),
            displayName.Replace(" ", string.Empty),
            displayName.Replace("-", string.Empty),
        };

        // Any failure while listing the install folder, such as a missing or unreadable path, is
        // swallowed, which leaves only the name variants.
        try
        {
            // Only the first five top-level executables, in enumeration order, are used.
            foreach (var executable in Directory.EnumerateFiles(installPath, "*.exe", SearchOption.TopDirectoryOnly).Take(5))
            {
                var name = Path.GetFileNameWithoutExtension(executable);
                if (!string.IsNullOrWhiteSpace(name))
                {
                    items.Add(name);
                }
            }
        }
        catch
        {
        }

        // Blank values are removed here; for example a whitespace-only display name trims to an
        // empty string.
        return [.. items.Where(value => !string.IsNullOrWhiteSpace(value))];
    }

    private void AddDirectories(string? root, IEnumerable<string> candidates, ISet<string> relatedDirectories)
    {
        // A blank or nonexistent root is skipped, so a known folder that cannot be resolved adds
        // nothing.
        if (string.IsNullOrWhiteSpace(root) || !Directory.Exists(root))
        {
            return;
        }

        foreach (var candidate in candidates)
        {
            var path = Path.Combine(root, candidate);
            if (Directory.Exists(path))
            {
                relatedDirectories.Add(path);
            }
        }
    }
}
