/*
 * Tests for the Epic Games install source. They cover its two static parsers, for per-game .item
 * manifests and for the launcher's LauncherInstalled.dat list, and DiscoverAsync, which combines
 * both under the ProgramData known folder. JSON cut off partway must give null or an empty list
 * instead of throwing.
 */
using SelbeTia.Collector.Core;

namespace SelbeTia.Collector.Tests;

public sealed class EpicInstallSourceTests
{
    [Fact]
    public void ParsersPreferTheirOwnNameFieldAndGiveNothingForABrokenFile()
    {
        using var folder = new TestFolder();
        var item = folder.WriteFile("a.item", """{ "AppName": "app", "DisplayName": "Shown", "InstallLocation": "C:\\A" }""");
        var launcher = folder.WriteFile("LauncherInstalled.dat", """
            { "InstallationList": [
                { "AppName": "app", "DisplayName": "Shown", "InstallLocation": "C:\\A" },
                { "DisplayName": "Only shown", "InstallLocation": "C:\\B" },
                { "AppName": "no-location" } ] }
            """);
        var broken = folder.WriteFile("broken.dat", """{ "InstallationList": [ """);

        Assert.Equal(new EpicInstallSource.EpicManifest("Shown", "C:\\A"), EpicInstallSource.ParseManifest(item));
        // The launcher list prefers AppName over DisplayName, the reverse of the item parser, and
        // drops an entry that has no InstallLocation.
        Assert.Equal([new("app", "C:\\A"), new("Only shown", "C:\\B")], EpicInstallSource.ParseLauncherInstalled(launcher));
        Assert.Null(EpicInstallSource.ParseManifest(broken));
        Assert.Empty(EpicInstallSource.ParseLauncherInstalled(broken));
    }

    [Fact]
    public async Task DiscoverAsyncLetsAnItemManifestBeatTheLauncherListForTheSameFolder()
    {
        using var folder = new TestFolder();
        var shared = folder.Folder("Games", "Shared");
        var launcherOnly = folder.Folder("Games", "LauncherOnly");
        // DiscoverAsync looks for both files relative to ProgramData, which the test maps to the
        // folder root.
        folder.WriteFile("Epic/EpicGamesLauncher/Data/Manifests/shared.item", $$"""{ "DisplayName": "From item", "InstallLocation": "{{shared}}" }""");
        folder.WriteFile("Epic/UnrealEngineLauncher/LauncherInstalled.dat", $$"""
            { "InstallationList": [
                { "AppName": "From launcher", "InstallLocation": "{{shared}}" },
                { "AppName": "Launcher only", "InstallLocation": "{{launcherOnly}}" } ] }
            """);
        var knownFolders = new TestKnownFolders(new() { [KnownFolderKind.ProgramData] = folder.Root });

        var games = await new EpicInstallSource(knownFolders, new RelatedDirectoryResolver(knownFolders)).DiscoverAsync(CancellationToken.None);

        // Shared appears only once, with the item manifest's name and method, so the manifest wins
        // over the launcher list for the same folder.
        Assert.Equal(
            [("From item", "manifest"), ("Launcher only", "launcher-installed")],
            games.OrderBy(x => x.DisplayName).Select(x => (x.DisplayName, x.DiscoveryMethod)));
    }
}
