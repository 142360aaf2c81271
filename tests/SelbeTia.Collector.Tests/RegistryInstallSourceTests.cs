/*
 * Tests for the GOG, Windows uninstall-key and Ubisoft registry install sources. They use a
 * TestRegistryReader that returns only the subkeys added for each hive and key path, in the order
 * they were added. Each test creates real folders, because the sources drop entries whose install
 * folder does not exist. The resolver has no known folders, so no related directories are found.
 */
using SelbeTia.Collector.Core;

namespace SelbeTia.Collector.Tests;

public sealed class RegistryInstallSourceTests
{
    private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
    private const RegistryHiveScope Machine = RegistryHiveScope.LocalMachine;
    private const RegistryHiveScope User = RegistryHiveScope.CurrentUser;

    private static readonly RelatedDirectoryResolver NoRelatedDirectories = new(new TestKnownFolders([]));

    [Fact]
    public async Task GogFallsBackThroughValueNamesSkipsMissingFoldersAndKeepsTheFirstHive()
    {
        using var folder = new TestFolder();
        string a = folder.Folder("A"), b = folder.Folder("B"), c = folder.Folder("C");
        // Subkey 1 uses lowercase path and has both gameName and name, 2 has InstallLocation and
        // name, 3 has only PATH, 4 points at a missing folder, and 5 repeats folder A in the user
        // hive.
        var registry = new TestRegistryReader()
            .Add(Machine, @"SOFTWARE\WOW6432Node\GOG.com\Games", "1", ("path", a), ("gameName", "Alpha"), ("name", "Not this"))
            .Add(Machine, @"SOFTWARE\GOG.com\Games", "2", ("InstallLocation", b), ("name", "Beta"))
            .Add(Machine, @"SOFTWARE\GOG.com\Games", "3", ("PATH", c))
            .Add(Machine, @"SOFTWARE\GOG.com\Games", "4", ("PATH", Path.Combine(folder.Root, "Missing")), ("gameName", "Missing"))
            .Add(User, @"SOFTWARE\GOG.com\Games", "5", ("PATH", a), ("gameName", "User copy"));

        var games = await new GogInstallSource(registry, NoRelatedDirectories).DiscoverAsync(CancellationToken.None);

        // The order follows the keys: WOW6432Node first, then the plain key, then the user hive.
        // gameName beats name, and the subkey name "3" is the last fallback. User copy is dropped
        // because A was already found under the machine hive.
        Assert.Equal([("Alpha", a), ("Beta", b), ("3", c)], games.Select(x => (x.DisplayName, x.InstallPath)));
        Assert.All(games, x => Assert.Equal(("gog", "registry"), (x.Store, x.DiscoveryMethod)));
    }

    [Fact]
    public async Task UninstallEntriesNeedANameAndAnExistingFolderAndTheFirstHiveWins()
    {
        using var folder = new TestFolder();
        var a = folder.Folder("A");
        // NoName lacks DisplayName, Missing points at an absent folder, and AlphaUser shares
        // Alpha's folder from the user hive, so only Alpha survives.
        var registry = new TestRegistryReader()
            .Add(Machine, Uninstall, "NoName", ("InstallLocation", folder.Folder("B")))
            .Add(Machine, Uninstall, "Missing", ("DisplayName", "Missing"), ("InstallLocation", Path.Combine(folder.Root, "Missing")))
            .Add(Machine, Uninstall, "Alpha", ("DisplayName", "Alpha"), ("InstallLocation", a))
            .Add(User, Uninstall, "AlphaUser", ("DisplayName", "Alpha for the user"), ("InstallLocation", a));

        var games = await new UninstallRegistryInstallSource(registry, NoRelatedDirectories).DiscoverAsync(CancellationToken.None);

        var game = Assert.Single(games);
        Assert.Equal(("Alpha", a, "registry", "uninstall-key"), (game.DisplayName, game.InstallPath, game.Store, game.DiscoveryMethod));
    }

    [Fact]
    public async Task UbisoftBorrowsTheUninstallNameAndIgnoresEntriesWithoutAMarker()
    {
        using var folder = new TestFolder();
        string launched = folder.Folder("Launched"), other = folder.Folder("Other"), fallback = folder.Folder("Fallback");
        // Key 635 in the launcher's install list matches the uninstall key "Uplay Install 635",
        // whose DisplayName gives the name.
        var registry = new TestRegistryReader()
            .Add(Machine, @"SOFTWARE\WOW6432Node\Ubisoft\Launcher\Installs", "635", ("InstallDir", launched))
            .Add(Machine, Uninstall, "Uplay Install 635", ("DisplayName", "Far Game"), ("InstallLocation", launched), ("Publisher", "Ubisoft"))
            .Add(Machine, Uninstall, "Other", ("DisplayName", "Other App"), ("InstallLocation", other), ("Publisher", "Someone"))
            .Add(User, Uninstall, "Uplay Install 700", ("DisplayName", "Fallback Only"), ("InstallLocation", fallback), ("UninstallString", @"C:\Uplay\remove.exe"));

        var games = await new UbisoftInstallSource(registry, NoRelatedDirectories).DiscoverAsync(CancellationToken.None);

        Assert.Equal(
            [("Fallback Only", fallback, "uninstall-fallback"), ("Far Game", launched, "launcher-registry")],
            games.OrderBy(x => x.DisplayName).Select(x => (x.DisplayName, x.InstallPath, x.DiscoveryMethod)));
        // The game found through both the launcher key and its uninstall entry is expected to
        // carry two evidence paths.
        Assert.Equal(2, games.Single(x => x.InstallPath == launched).EvidencePaths.Count);
    }
}
