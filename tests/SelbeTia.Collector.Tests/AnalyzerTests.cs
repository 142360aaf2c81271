/*
 * Checks the three analyzers and the import reader against real files. Each test builds a
 * temporary folder, copies in the sample executable from the TestData output folder or writes
 * placeholder files, indexes it with the bounded indexer, and runs one analyzer through a context
 * with no extra data. The version test swaps in a fixed version reader, so version choice can be
 * checked without a versioned executable.
 */
using SelbeTia.Collector.Analyzers;
using SelbeTia.Collector.Core;
using SelbeTia.Contracts;

namespace SelbeTia.Collector.Tests;

public sealed class AnalyzerTests
{
    /// <summary>
    /// The assertions rely on this sample importing steam_api64.dll and not being a managed
    /// assembly.
    /// </summary>
    private static readonly string GameExe = Path.Combine(AppContext.BaseDirectory, "TestData", "Game.exe");

    private static async Task<IReadOnlyList<ObservedDataPointDto>> AnalyzeAsync(IGameAnalyzer analyzer, string root)
    {
        // Uses the same store and discovery method that the start test expects for an extra-root
        // game.
        var game = new DiscoveredGame("Game", root, "manual", "extra-root", [], []);
        var index = await new BoundedFileIndexer().CreateAsync(game, CancellationToken.None);
        return await analyzer.AnalyzeAsync(new GameAnalysisContext(game, index, []), CancellationToken.None);
    }

    [Fact]
    public async Task GraphicsMiddlewareFindsKnownFilesTheFmodFallbackAndImports()
    {
        using var folder = new TestFolder();
        File.Copy(GameExe, Path.Combine(folder.Root, "Game.exe"));
        // Written in upper case, yet the evidence reports "d3d11.dll", so the filename match
        // ignores case.
        folder.WriteFile("D3D11.DLL");
        // This is not a listed filename; the test expects it to be caught by the FMOD fallback,
        // whose note is just "fmod".
        folder.WriteFile("fmod_custom.dll");

        var points = await AnalyzeAsync(new GraphicsMiddlewareAnalyzer(), folder.Root);

        // The points are compared as a sorted list, so analyzer output order doesn't matter. The
        // text after "heuristic:" in the first evidence note names what matched; the file matches
        // score 0.60 and the import match 0.58.
        Assert.Equal(
            [("Direct3D 11", 0.60m, "d3d11.dll"), ("FMOD", 0.60m, "fmod"), ("Steamworks", 0.58m, "import:steam_api64.dll")],
            points.Select(x => (x.Value, x.Confidence, x.Evidence[0].Notes!.Split("heuristic:")[1])).Order());
    }

    [Fact]
    public async Task ImportInspectorGivesNothingForATruncatedOrNonPortableExecutable()
    {
        using var folder = new TestFolder();
        var truncated = Path.Combine(folder.Root, "Truncated.exe");
        // Keeps only the first 1024 bytes of the sample, so the file begins like a real executable
        // but the test expects no imports from it.
        File.WriteAllBytes(truncated, File.ReadAllBytes(GameExe)[..1024]);
        // Begins with "MZ", the DOS header signature, but has nothing else of the format.
        var text = folder.WriteFile("Text.exe", "MZ but not a portable executable");
        // Both files must be in the index, because the inspector reads through it.
        var index = await BoundedFileIndexTests.IndexAsync(folder.Root);

        Assert.Empty(PortableExecutableImportInspector.ReadImportedModules(index, truncated));
        Assert.Empty(PortableExecutableImportInspector.ReadImportedModules(index, text));
    }

    [Fact]
    public async Task DotNetRuntimeCountsAManagedAssemblyOnceAndNativeBinariesNever()
    {
        using var folder = new TestFolder();
        File.Copy(GameExe, Path.Combine(folder.Root, "Game.exe"));
        folder.WriteFile("d3d11.dll");
        // A native executable plus a placeholder DLL give no .NET point.
        Assert.Empty(await AnalyzeAsync(new DotNetRuntimeAnalyzer(), folder.Root));

        // Two managed assemblies, taken from the test's own dependencies, still give a single
        // point.
        File.Copy(typeof(ObservedDataPointDto).Assembly.Location, Path.Combine(folder.Root, "One.dll"));
        File.Copy(typeof(DiscoveredGame).Assembly.Location, Path.Combine(folder.Root, "Two.dll"));
        var point = Assert.Single(await AnalyzeAsync(new DotNetRuntimeAnalyzer(), folder.Root));
        Assert.Equal(("runtime.dotnet", ".NET/Mono"), (point.Key, point.Value));
    }

    [Fact]
    public async Task VersionPrefersTheProductVersionThenTheFileVersion()
    {
        using var folder = new TestFolder();
        folder.WriteFile("Game.exe");

        async Task<string?> VersionAsync(string? product, string? file) =>
            (await AnalyzeAsync(new VersionAnalyzer(new FixedVersion(new FileVersionMetadata(product, file))), folder.Root)).SingleOrDefault()?.GameVersion;

        Assert.Equal("1.5", await VersionAsync("1.5", "9.9.9.9"));
        // A whitespace-only product version falls back to the file version.
        Assert.Equal("2.0.0.0", await VersionAsync(" ", "2.0.0.0"));
        Assert.Null(await VersionAsync(null, null));
    }

    /// <summary>
    /// Returns the same metadata whatever path it is asked about.
    /// </summary>
    private sealed class FixedVersion(FileVersionMetadata metadata) : IFileVersionReader
    {
        public FileVersionMetadata Read(string executablePath) => metadata;
    }
}
