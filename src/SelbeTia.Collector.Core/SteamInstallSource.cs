/*
 * Finds Steam games by locating Steam install roots, reading each root's libraryfolders.vdf for
 * library locations, and parsing every appmanifest_*.acf in those libraries. A game's folder is
 * steamapps\common\<installdir> inside its library, and the game is reported only if that folder
 * exists. Results go into a plain list, so a game seen through two roots is returned twice, and
 * WindowsGameLocator merges the copies on their full path.
 */
using System.Runtime.Versioning;

namespace SelbeTia.Collector.Core;

[SupportedOSPlatform("windows")]
public sealed class SteamInstallSource : IGameInstallSource
{
    private readonly IKnownFolderResolver _knownFolderResolver;
    private readonly IRegistryReader _registryReader;
    private readonly RelatedDirectoryResolver _relatedDirectoryResolver;

    public SteamInstallSource(
        IKnownFolderResolver knownFolderResolver,
        IRegistryReader registryReader,
        RelatedDirectoryResolver relatedDirectoryResolver)
    {
        _knownFolderResolver = knownFolderResolver;
        _registryReader = registryReader;
        _relatedDirectoryResolver = relatedDirectoryResolver;
    }

    public Task<IReadOnlyList<DiscoveredGame>> DiscoverAsync(CancellationToken cancellationToken)
    {
        // Roots come from the Program Files (x86)\Steam folder and the registry InstallPath; the
        // set drops exact case-insensitive duplicates, but two different spellings of one folder
        // both stay.
        var steamRoots = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var programFilesX86 = _knownFolderResolver.GetPath(KnownFolderKind.ProgramFilesX86);
        if (!string.IsNullOrWhiteSpace(programFilesX86))
        {
            steamRoots.Add(Path.Combine(programFilesX86, "Steam"));
        }

        var installPath = _registryReader.GetValue(
            RegistryHiveScope.LocalMachine,
            @"SOFTWARE\WOW6432Node\Valve\Steam",
            "InstallPath");

        if (!string.IsNullOrWhiteSpace(installPath))
        {
            steamRoots.Add(installPath);
        }

        var discovered = new List<DiscoveredGame>();
        foreach (var steamRoot in steamRoots.Where(Directory.Exists))
        {
            var libraryFoldersPath = Path.Combine(steamRoot, "steamapps", "libraryfolders.vdf");
            foreach (var libraryPath in GetLibraryPaths(libraryFoldersPath))
            {
                var steamAppsPath = Path.Combine(libraryPath, "steamapps");
                if (!Directory.Exists(steamAppsPath))
                {
                    continue;
                }

                foreach (var manifestPath in Directory.EnumerateFiles(steamAppsPath, "appmanifest_*.acf"))
                {
                    var manifest = ParseAppManifest(manifestPath);
                    if (manifest is null)
                    {
                        continue;
                    }

                    // Example: installdir "MyGame" in the library D:\Lib gives
                    // D:\Lib\steamapps\common\MyGame.
                    var gamePath = Path.Combine(steamAppsPath, "common", manifest.InstallDir);
                    if (!Directory.Exists(gamePath))
                    {
                        continue;
                    }

                    discovered.Add(DiscoveryHelpers.CreateGame(
                        manifest.DisplayName,
                        gamePath,
                        "steam",
                        "vdf",
                        [libraryFoldersPath, manifestPath],
                        _relatedDirectoryResolver.GetRelatedDirectories(manifest.DisplayName, gamePath)));
                }
            }
        }

        return Task.FromResult<IReadOnlyList<DiscoveredGame>>(discovered);
    }

    public static IReadOnlyList<string> GetLibraryPaths(string libraryFoldersPath)
    {
        if (!File.Exists(libraryFoldersPath))
        {
            return Array.Empty<string>();
        }

        var document = ValveKeyValueParser.Parse(File.ReadAllText(libraryFoldersPath));
        // Uses the libraryfolders object when present and otherwise scans the document root
        // itself.
        var libraryNode = document.GetObject("libraryfolders") ?? document;
        var results = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var entry in libraryNode)
        {
            // Accepts two entry shapes: a plain string that names an existing folder, or a nested
            // object whose path value names one; any other string, or a folder that does not
            // exist, is skipped.
            if (entry.Value is string stringValue && Directory.Exists(stringValue))
            {
                results.Add(stringValue);
                continue;
            }

            if (entry.Value is ValveKeyValueObject nestedObject)
            {
                var pathText = nestedObject.GetString("path");
                if (!string.IsNullOrWhiteSpace(pathText) && Directory.Exists(pathText))
                {
                    results.Add(pathText);
                }
            }
        }

        return results.ToArray();
    }

    public static SteamManifest? ParseAppManifest(string manifestPath)
    {
        if (!File.Exists(manifestPath))
        {
            return null;
        }

        var document = ValveKeyValueParser.Parse(File.ReadAllText(manifestPath));
        var appState = document.GetObject("AppState");
        if (appState is null)
        {
            return null;
        }

        // The display name falls back to installdir when name is blank, but a manifest without
        // installdir is rejected because the game folder cannot be built without it.
        var installDir = appState.GetString("installdir");
        var displayName = DiscoveryHelpers.FirstNonEmpty(
            appState.GetString("name"),
            installDir);

        if (string.IsNullOrWhiteSpace(displayName) || string.IsNullOrWhiteSpace(installDir))
        {
            return null;
        }

        return new SteamManifest(displayName, installDir);
    }

    public sealed record SteamManifest(string DisplayName, string InstallDir);
}
