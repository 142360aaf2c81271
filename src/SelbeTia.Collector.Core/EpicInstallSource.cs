/*
 * Finds Epic Games Launcher installs from two JSON sources under ProgramData: the per-game .item
 * manifests and the launcher's LauncherInstalled.dat list. Manifests are read first and stored by
 * install path; entries from the installed list are then added only for paths not already present,
 * so a manifest record beats a list record for the same folder. Entries whose install folder does
 * not exist are dropped, and a parse failure in either source yields nothing for that file instead
 * of an exception. All work runs synchronously and the result is wrapped in a completed task.
 */
using System.Runtime.Versioning;
using System.Text.Json;

namespace SelbeTia.Collector.Core;

[SupportedOSPlatform("windows")]
public sealed class EpicInstallSource : IGameInstallSource
{
    private readonly IKnownFolderResolver _knownFolderResolver;
    private readonly RelatedDirectoryResolver _relatedDirectoryResolver;

    public EpicInstallSource(
        IKnownFolderResolver knownFolderResolver,
        RelatedDirectoryResolver relatedDirectoryResolver)
    {
        _knownFolderResolver = knownFolderResolver;
        _relatedDirectoryResolver = relatedDirectoryResolver;
    }

    public Task<IReadOnlyList<DiscoveredGame>> DiscoverAsync(CancellationToken cancellationToken)
    {
        // Without a ProgramData path neither source location can be built, so discovery returns an
        // empty list.
        var programData = _knownFolderResolver.GetPath(KnownFolderKind.ProgramData);
        if (string.IsNullOrWhiteSpace(programData))
        {
            return Task.FromResult<IReadOnlyList<DiscoveredGame>>(Array.Empty<DiscoveredGame>());
        }

        // Keys are the raw install paths, compared case-insensitively and not normalised here, so
        // differently spelled paths stay separate until MergeGame applies GetFullPath in
        // WindowsGameLocator.
        var discovered = new Dictionary<string, DiscoveredGame>(StringComparer.OrdinalIgnoreCase);
        var manifestRoot = Path.Combine(programData, "Epic", "EpicGamesLauncher", "Data", "Manifests");
        if (Directory.Exists(manifestRoot))
        {
            foreach (var manifestPath in Directory.EnumerateFiles(manifestRoot, "*.item"))
            {
                var manifest = ParseManifest(manifestPath);
                if (manifest is null || !Directory.Exists(manifest.InstallPath))
                {
                    continue;
                }

                // This uses indexer assignment, so if two manifests name the same install path,
                // the one enumerated later replaces the earlier one.
                discovered[manifest.InstallPath] = DiscoveryHelpers.CreateGame(
                    manifest.DisplayName,
                    manifest.InstallPath,
                    "epic",
                    "manifest",
                    [manifestPath],
                    _relatedDirectoryResolver.GetRelatedDirectories(manifest.DisplayName, manifest.InstallPath));
            }
        }

        var launcherInstalledPath = Path.Combine(programData, "Epic", "UnrealEngineLauncher", "LauncherInstalled.dat");
        foreach (var manifest in ParseLauncherInstalled(launcherInstalledPath))
        {
            if (!Directory.Exists(manifest.InstallPath))
            {
                continue;
            }

            // TryAdd leaves any manifest record in place, so a folder known from both sources
            // keeps the manifest method, which also scores 950 against 940 in DiscoveryHelpers.
            discovered.TryAdd(
                manifest.InstallPath,
                DiscoveryHelpers.CreateGame(
                    manifest.DisplayName,
                    manifest.InstallPath,
                    "epic",
                    "launcher-installed",
                    [launcherInstalledPath],
                    _relatedDirectoryResolver.GetRelatedDirectories(manifest.DisplayName, manifest.InstallPath)));
        }

        return Task.FromResult<IReadOnlyList<DiscoveredGame>>(discovered.Values.ToArray());
    }

    public static EpicManifest? ParseManifest(string manifestPath)
    {
        if (!File.Exists(manifestPath))
        {
            return null;
        }

        try
        {
            // Any failure while reading or parsing, including GetString on a property that is
            // neither a string nor null, is caught below and returns null.
            using var document = JsonDocument.Parse(File.ReadAllText(manifestPath));
            var root = document.RootElement;
            if (!root.TryGetProperty("InstallLocation", out var installLocationElement))
            {
                return null;
            }

            var installLocation = installLocationElement.GetString();
            // DisplayName is preferred, and AppName is used only when DisplayName is missing or
            // blank; ParseLauncherInstalled uses the opposite order.
            var displayName = DiscoveryHelpers.FirstNonEmpty(
                root.TryGetProperty("DisplayName", out var displayNameElement) ? displayNameElement.GetString() : null,
                root.TryGetProperty("AppName", out var appNameElement) ? appNameElement.GetString() : null);

            if (string.IsNullOrWhiteSpace(displayName) || string.IsNullOrWhiteSpace(installLocation))
            {
                return null;
            }

            return new EpicManifest(displayName, installLocation);
        }
        catch
        {
            return null;
        }
    }

    public static IReadOnlyList<EpicManifest> ParseLauncherInstalled(string launcherInstalledPath)
    {
        if (!File.Exists(launcherInstalledPath))
        {
            return Array.Empty<EpicManifest>();
        }

        try
        {
            using var document = JsonDocument.Parse(File.ReadAllText(launcherInstalledPath));
            if (!document.RootElement.TryGetProperty("InstallationList", out var installationList) ||
                installationList.ValueKind != JsonValueKind.Array)
            {
                return Array.Empty<EpicManifest>();
            }

            // ToArray materialises the projection inside the try, before the JsonDocument is
            // disposed, so a throw from any entry is caught; such a throw empties the whole
            // result, not just that entry.
            return installationList.EnumerateArray()
                .Select(entry =>
                {
                    var installLocation = entry.TryGetProperty("InstallLocation", out var installLocationElement)
                        ? installLocationElement.GetString()
                        : null;
                    var displayName = DiscoveryHelpers.FirstNonEmpty(
                        entry.TryGetProperty("AppName", out var appNameElement) ? appNameElement.GetString() : null,
                        entry.TryGetProperty("DisplayName", out var displayNameElement) ? displayNameElement.GetString() : null);

                    // An entry without a usable name or location becomes null, and OfType then
                    // removes it.
                    return string.IsNullOrWhiteSpace(displayName) || string.IsNullOrWhiteSpace(installLocation)
                        ? null
                        : new EpicManifest(displayName, installLocation);
                })
                .OfType<EpicManifest>()
                .ToArray();
        }
        catch
        {
            return Array.Empty<EpicManifest>();
        }
    }

    public sealed record EpicManifest(string DisplayName, string InstallPath);
}
