/*
 * Runs the published collector through the shared fixture and checks its printed version line and
 * a scan of a prepared games folder passed as --extra-root. The scan output is parsed as the
 * camelCase JSON array Program writes.
 */
using System.Text.Json;

namespace SelbeTia.Collector.Tests;

[Collection("wine")]
public sealed class CollectorStartTests(PublishedCollectorFixture collector)
{
    [Fact]
    public void VersionPrintsTheCollectorVersion()
    {
        var run = collector.Run("version");

        Assert.Equal(0, run.ExitCode);
        // "package dev" is the fallback the metadata tests show when no version file supplies a
        // package hash.
        Assert.Equal("SelbeTia collector 1.0.0 (protocol 2, channel dev, package dev)", run.StandardOutput.Trim());
    }

    [Fact]
    public void ScanOfAnExtraRootReportsTheGameAndItsPoints()
    {
        var games = collector.CreateGamesFolder();

        var run = collector.Run("scan", "--extra-root", PublishedCollectorFixture.ToWinePath(games));

        Assert.Equal(0, run.ExitCode);
        // Exactly one reported game must be named Old Keep.
        var game = JsonDocument.Parse(run.StandardOutput).RootElement.EnumerateArray()
            .Single(x => x.GetProperty("game").GetProperty("displayName").GetString() == "Old Keep");
        Assert.Equal("manual", game.GetProperty("game").GetProperty("store").GetString());
        Assert.Equal("extra-root", game.GetProperty("game").GetProperty("discoveryMethod").GetString());
        var points = game.GetProperty("dataPoints").EnumerateArray()
            .Select(x => $"{x.GetProperty("key").GetString()}={x.GetProperty("value").GetString()} {x.GetProperty("evidence")[0].GetProperty("notes").GetString()}")
            .ToArray();
        Assert.Contains(points, x => x.StartsWith("graphics.api=Direct3D 11 "));
        Assert.Contains(points, x => x.StartsWith("runtime.dotnet=.NET/Mono "));
        // Steamworks must be found through the executable's imports, not through a file.
        Assert.Contains(points, x => x.StartsWith("library.name=Steamworks ") && x.EndsWith("heuristic:import:steam_api64.dll"));
        Assert.Contains(points, x => x.StartsWith("game.version=1.4.2 "));
    }
}
