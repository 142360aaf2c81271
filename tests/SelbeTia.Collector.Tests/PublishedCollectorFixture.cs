/*
 * Publishes the collector once as a self-contained Windows executable, then runs it under Wine and
 * captures its exit code and both output streams. The constructor walks up from the test binaries
 * to the folder holding SelbeTia.slnx and publishes into a temporary root. If publishing fails,
 * the constructor's assertion fails. Everything used later lives under that root: the published
 * exe, each games folder and the Wine prefix. Dispose stops that prefix's wineserver before
 * deleting the root.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using SelbeTia.Contracts;

namespace SelbeTia.Collector.Tests;

public sealed record CollectorRun(int ExitCode, string StandardOutput, string StandardError);

/// <summary>
/// Publishes the collector for Windows once per test run and starts it under Wine, with its own
/// temporary Wine prefix.
/// </summary>
public sealed class PublishedCollectorFixture : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("selbetia-e2e-").FullName;

    public PublishedCollectorFixture()
    {
        var repository = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up parent folders from the test output until it reaches the one holding the
        // solution file.
        while (!File.Exists(Path.Combine(repository.FullName, "SelbeTia.slnx")))
        {
            repository = repository.Parent!;
        }

        // Picks win-arm64 on an Arm64 host and win-x64 on any other.
        var runtime = RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "win-arm64" : "win-x64";
        var publish = Start("dotnet", null, "publish", Path.Combine(repository.FullName, "src", "SelbeTia.Collector"),
            "-r", runtime, "--self-contained", "-o", Path.Combine(_root, "collector"), "--artifacts-path", Path.Combine(_root, "artifacts"));
        // The publish output becomes the failure message, so a broken build shows its log.
        Assert.True(publish.ExitCode == 0, publish.StandardOutput);
    }

    public string WinePrefix => Path.Combine(_root, "prefix");

    public CollectorRun Run(params string[] args) =>
        Start("wine", WinePrefix, [Path.Combine(_root, "collector", "SelbeTia.Collector.exe"), .. args]);

    /// <summary>
    /// Makes a games folder holding "Old Keep": the Game.exe fixture, a d3d11.dll and a managed .dll.
    /// </summary>
    public string CreateGamesFolder()
    {
        // A GUID-named parent gives each call its own path. Runs in the shared prefix then never
        // see an earlier games folder again.
        var game = Directory.CreateDirectory(Path.Combine(_root, "games-" + Guid.NewGuid().ToString("N"), "Old Keep")).FullName;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "TestData", "Game.exe"), Path.Combine(game, "Game.exe"));
        File.WriteAllText(Path.Combine(game, "d3d11.dll"), "not a real library");
        // Copies the contracts assembly so the game holds one real managed DLL next to the
        // plain-text d3d11.dll.
        File.Copy(typeof(ObservedDataPointDto).Assembly.Location, Path.Combine(game, "Managed.dll"));
        // Returns the parent, so Old Keep becomes a direct child of whatever extra root is passed
        // to the collector.
        return Path.GetDirectoryName(game)!;
    }

    /// <summary>
    /// Wine shows the Linux root as drive Z:.
    /// </summary>
    public static string ToWinePath(string linuxPath) => "Z:" + linuxPath.Replace('/', '\\');

    public void Dispose()
    {
        // Stops the prefix's Wine server before the root, which contains the prefix, is deleted.
        Start("wineserver", WinePrefix, "-k");
        Directory.Delete(_root, recursive: true);
    }

    private static CollectorRun Start(string fileName, string? winePrefix, params string[] args)
    {
        var startInfo = new ProcessStartInfo(fileName, args)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        if (winePrefix is not null)
        {
            // Only Wine runs get a prefix. WINEDEBUG=-all turns off Wine's debug channels, so
            // standard error carries only what the program itself writes.
            startInfo.Environment["WINEPREFIX"] = winePrefix;
            startInfo.Environment["WINEDEBUG"] = "-all";
        }

        using var process = Process.Start(startInfo)!;
        // Standard error is read asynchronously while standard output is read to the end. A child
        // that fills one pipe therefore can't block while the other is being drained.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return new CollectorRun(process.ExitCode, output, error.Result);
    }
}

/// <summary>
/// Every test class in the "wine" collection shares one PublishedCollectorFixture instance, and
/// xUnit runs them serially.
/// </summary>
[CollectionDefinition("wine")]
public sealed class WineCollection : ICollectionFixture<PublishedCollectorFixture>;
