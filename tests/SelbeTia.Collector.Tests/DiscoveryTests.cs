/*
 * Unit tests for discovery pieces that run without Wine: the extra-root install source, the
 * Battle.net product database parser, the merging of records found by several sources, and the
 * resolver for related folders. They create real files under a TestFolder and pass known-folder
 * paths through TestKnownFolders. The code under test reads the disk but never touches the real
 * user folders.
 */
using SelbeTia.Collector.Core;

namespace SelbeTia.Collector.Tests;

public sealed class DiscoveryTests
{
    [Fact]
    public async Task ExtraRootTestsTheRootAndItsDirectChildrenOnly()
    {
        using var folder = new TestFolder();
        // Root.exe sits directly in Library, which makes Library itself a game.
        folder.WriteFile("Library/Root.exe");
        folder.WriteFile("Library/ExeGame/game.exe");
        folder.Folder("Library", "UnityGame", "UnityGame_Data");
        folder.WriteFile("Library/GodotGame/game.pck");
        // deep.exe is two levels below Library, so it is never examined and Tools does not appear
        // in the results.
        folder.WriteFile("Library/Tools/Deep/deep.exe");
        // A root the user may not list (this only denies when the tests run as a user other than root).
        var locked = folder.Folder("Locked");
        File.SetUnixFileMode(locked, UnixFileMode.None);
        var knownFolders = new TestKnownFolders([]);
        // The trailing separator on Library checks that the root still gets the display name
        // Library. The Missing root checks that a folder that doesn't exist is skipped without
        // failing discovery.
        var options = new CollectorScanOptions { ExtraRoots = [locked, Path.Combine(folder.Root, "Library") + "/", Path.Combine(folder.Root, "Missing")] };

        var games = await new ExtraRootInstallSource(options, new RelatedDirectoryResolver(knownFolders)).DiscoverAsync(CancellationToken.None);
        // Restores access so TestFolder's Dispose can delete the locked folder.
        File.SetUnixFileMode(locked, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        // UnityGame has only a _Data folder and GodotGame only a .pck file, yet both count as
        // games alongside the exe-based ones.
        Assert.Equal(["ExeGame", "GodotGame", "Library", "UnityGame"], games.Select(x => x.DisplayName).Order());
        Assert.All(games, x => Assert.Equal(("manual", "extra-root"), (x.Store, x.DiscoveryMethod)));
    }

    [Fact]
    public void BattleNetDatabaseKeepsTheInstallsBeforeAFieldWhoseLengthRunsPastTheEnd()
    {
        using var folder = new TestFolder();
        var path = Path.Combine(folder.Root, "product.db");
        // A single complete install entry carrying the product name "pro" and the path C:\G.
        byte[] install = [0x12, 3, .. "pro"u8, 0x1A, 6, 0x0A, 4, .. "C:\\G"u8];
        // The file holds that entry first, then a second top-level entry whose declared length
        // runs past the end of the file. Parse must still return the install it read before that
        // entry.
        File.WriteAllBytes(path, [0x0A, (byte)install.Length, .. install, 0x0A, 0xFF, 0xFF, 0xFF, 0xFF, 0x07, 0]);

        var installs = BattleNetProductDatabase.Parse(path);

        Assert.Equal([new BattleNetProductInstall("pro", "C:\\G", true)], installs);
    }

    [Fact]
    public void MergeGameTakesTheHigherPriorityRecordAndUnionsItsLists()
    {
        var discovered = new Dictionary<string, DiscoveredGame>(StringComparer.OrdinalIgnoreCase);

        DiscoveryHelpers.MergeGame(discovered, new("Uninstall name", "/games/x", "registry", "uninstall-key", ["E1"], ["R1"]));
        // "/games/./x" normalises to the same key as "/games/x". The steam record wins over the
        // registry one, while e1 and r1 match E1 and R1 without regard to case and keep the first
        // spelling.
        DiscoveryHelpers.MergeGame(discovered, new("Steam name", "/games/./x", "steam", "vdf", ["e1", "E2"], ["r1", "R2"]));
        DiscoveryHelpers.MergeGame(discovered, new("First", "/games/y", "manual", "extra-root", ["A"], []));
        // For records of equal standing the first record's name is kept, and the second only adds
        // its lists: A then B.
        DiscoveryHelpers.MergeGame(discovered, new("Second", "/games/y", "manual", "extra-root", ["B"], []));

        var merged = discovered["/games/x"];
        Assert.Equal(("Steam name", "/games/x", "steam", "vdf"), (merged.DisplayName, merged.InstallPath, merged.Store, merged.DiscoveryMethod));
        Assert.Equal(["E1", "E2"], merged.EvidencePaths);
        Assert.Equal(["R1", "R2"], merged.RelatedDirectories);
        Assert.Equal("First", discovered["/games/y"].DisplayName);
        Assert.Equal(["A", "B"], discovered["/games/y"].EvidencePaths);
    }

    [Fact]
    public void RelatedDirectoriesAreExistingNameVariantsUnderTheKnownFoldersAndMyGames()
    {
        using var folder = new TestFolder();
        folder.WriteFile("Install/Launcher.exe");
        // Expected matches are the game name with the hyphen removed, with spaces removed, and
        // unchanged. They also include Launcher, which appears only as the exe name in the install
        // folder, and a match under Docs/My Games.
        string[] expected =
        [
            folder.Folder("Saved", "FooBar Game"),
            folder.Folder("Local", "Launcher"),
            folder.Folder("Docs", "My Games", "Foo-BarGame"),
            folder.Folder("Docs", "Foo-Bar Game"),
        ];
        // Unrelated resembles no variant, so it must not be returned.
        folder.Folder("Saved", "Unrelated");
        var knownFolders = new TestKnownFolders(new()
        {
            [KnownFolderKind.SavedGames] = Path.Combine(folder.Root, "Saved"),
            [KnownFolderKind.LocalAppData] = Path.Combine(folder.Root, "Local"),
            [KnownFolderKind.LocalLow] = Path.Combine(folder.Root, "Missing"),
            [KnownFolderKind.Documents] = Path.Combine(folder.Root, "Docs"),
        });

        var related = new RelatedDirectoryResolver(knownFolders).GetRelatedDirectories("Foo-Bar Game", Path.Combine(folder.Root, "Install"));

        Assert.Equal(expected.Order(), related.Order());
    }
}
