/*
 * Tests for the Steam install source. They cover reading library paths from libraryfolders.vdf,
 * parsing appmanifest .acf files, and DiscoverAsync. DiscoverAsync starts from the Steam install
 * path in the registry, goes through each library's manifests and ends at the game folders under
 * steamapps/common.
 */
using SelbeTia.Collector.Core;

namespace SelbeTia.Collector.Tests;

public sealed class SteamInstallSourceTests
{
    [Fact]
    public void GetLibraryPathsReadsBothLayoutsAndKeepsOnlyExistingFolders()
    {
        using var folder = new TestFolder();
        var modern = folder.Folder("Steam");
        var legacy = folder.Folder("OldLibrary");
        // Entry 0 uses the object layout with a path key, and entry 1 the older layout where the
        // value is the path itself. Entry 2 points at a missing folder that must be dropped.
        var vdf = folder.WriteFile("libraryfolders.vdf", $$"""
            "libraryfolders"
            {
                "0" { "path" "{{modern}}" "label" "" }
                "1" "{{legacy}}"
                "2" { "path" "{{folder.Root}}/Missing" }
            }
            """);

        Assert.Equal([modern, legacy], SteamInstallSource.GetLibraryPaths(vdf));
    }

    [Fact]
    public void ParseAppManifestUnescapesValuesAndFallsBackToInstallDirForTheName()
    {
        using var folder = new TestFolder();
        // The raw literals keep VDF escapes: \" in the name becomes a quote and \\ in installdir
        // becomes one backslash.
        var escaped = folder.WriteFile("a.acf", """" "AppState" { "name" "Say \"Hi\"" "installdir" "C:\\Games" } """");
        // A name that is only whitespace counts as missing, so installdir supplies the name as
        // well.
        var unnamed = folder.WriteFile("b.acf", """" "AppState" { "name" " " "installdir" "Quiet" } """");

        Assert.Equal(new SteamInstallSource.SteamManifest("Say \"Hi\"", "C:\\Games"), SteamInstallSource.ParseAppManifest(escaped));
        Assert.Equal(new SteamInstallSource.SteamManifest("Quiet", "Quiet"), SteamInstallSource.ParseAppManifest(unnamed));
    }

    [Fact]
    public async Task DiscoverAsyncDropsAManifestWhoseGameFolderIsMissing()
    {
        using var folder = new TestFolder();
        var steam = folder.Folder("Steam");
        var vdf = folder.WriteFile("Steam/steamapps/libraryfolders.vdf", $$"""
            "libraryfolders" { "0" { "path" "{{steam}}" } }
            """);
        var present = folder.WriteFile("Steam/steamapps/appmanifest_1.acf", """" "AppState" { "name" "Present Game" "installdir" "Present" } """");
        // No steamapps/common/Gone folder is created, so this manifest is dropped.
        folder.WriteFile("Steam/steamapps/appmanifest_2.acf", """" "AppState" { "name" "Gone Game" "installdir" "Gone" } """");
        var gamePath = folder.Folder("Steam", "steamapps", "common", "Present");
        var registry = new TestRegistryReader();
        // Only this registry value is set. Discovery must reach Steam through it and then read
        // steamapps/libraryfolders.vdf below that path.
        registry.Values[(RegistryHiveScope.LocalMachine, @"SOFTWARE\WOW6432Node\Valve\Steam", "InstallPath")] = steam;
        var knownFolders = new TestKnownFolders([]);

        var games = await new SteamInstallSource(knownFolders, registry, new RelatedDirectoryResolver(knownFolders)).DiscoverAsync(CancellationToken.None);

        var game = Assert.Single(games);
        Assert.Equal(("Present Game", gamePath, "steam", "vdf"), (game.DisplayName, game.InstallPath, game.Store, game.DiscoveryMethod));
        // Evidence lists the library file first, then the game's manifest.
        Assert.Equal([vdf, present], game.EvidencePaths);
    }
}
