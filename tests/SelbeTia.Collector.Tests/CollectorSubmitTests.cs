/*
 * End-to-end tests that run the published Windows collector under Wine against an in-process
 * SelbeTia server. Each test starts its own server on a loopback port chosen by the OS and creates
 * a fresh games folder holding one game. It converts that folder's path to Wine's Z: form, runs
 * the collector with submit or scan arguments, and checks the exit code and both output streams.
 * The "wine" collection gives all these tests one shared PublishedCollectorFixture and runs them
 * one at a time. Runs therefore share the same Wine prefix, and the collector state written by one
 * run is seen by the next.
 */
using Microsoft.AspNetCore.Builder;
using SelbeTia.Stubs;

namespace SelbeTia.Collector.Tests;

/// <summary>
/// Runs the published collector under Wine against the stand-in server, hosted here on a free
/// loopback port with the credentials from its appsettings.json.
/// </summary>
[Collection("wine")]
public sealed class CollectorSubmitTests(PublishedCollectorFixture collector)
{
    /// <summary>
    /// Spread after the submit arguments. These are the key and secret the server accepts, unlike
    /// the wrong secret used in the second test.
    /// </summary>
    private static readonly string[] KeyAndSecret = ["--submitter-key", "local-submitter", "--secret", "local-secret"];

    [Fact]
    public async Task SubmitSendsOnceAndAgainOnlyWhenRescanned()
    {
        await using var server = await StartServerAsync();
        var games = PublishedCollectorFixture.ToWinePath(collector.CreateGamesFolder());
        // server.Urls.Single() is the address actually bound, because port 0 lets the OS choose
        // the port.
        string[] submit = ["submit", "--base-url", server.Urls.Single(), "--extra-root", games];

        var first = collector.Run([.. submit, .. KeyAndSecret]);
        Assert.Equal(0, first.ExitCode);
        Assert.Contains("Old Keep: no prior submission state", first.StandardOutput);
        Assert.Matches(@"Submitted batch [0-9a-f-]{36}: 4 data points, status Finalized\.", first.StandardOutput);
        // The collector writes its state somewhere under the prefix's user profiles. Searching
        // every directory below drive_c/users finds it without knowing the Wine user name, and
        // Single fails if there is more than one.
        var stateFile = Directory.GetFiles(Path.Combine(collector.WinePrefix, "drive_c", "users"), "collector-state.json", SearchOption.AllDirectories).Single();
        // The state file is JSON, so every backslash in the stored path is doubled. The expected
        // text is doubled the same way: Z:\tmp\g becomes Z:\\tmp\\g, then \\Old Keep is appended.
        Assert.Contains(games.Replace("\\", "\\\\") + "\\\\Old Keep", File.ReadAllText(stateFile));

        // Same arguments again. The state saved by the first run makes the collector skip Old Keep
        // and send no batch.
        var second = collector.Run([.. submit, .. KeyAndSecret]);
        Assert.Equal(0, second.ExitCode);
        Assert.Contains("Old Keep: unchanged since last successful submission", second.StandardOutput);
        Assert.Contains("Nothing to send.", second.StandardOutput);

        // --full-rescan ignores the saved state, so the same 4 data points are sent again. This
        // run does not check the exit code.
        var rescan = collector.Run([.. submit, .. KeyAndSecret, "--full-rescan"]);
        Assert.Contains("Old Keep: full rescan requested", rescan.StandardOutput);
        Assert.Contains(": 4 data points, status Finalized.", rescan.StandardOutput);

        // Authenticates with a command token instead of key and secret. It keeps --full-rescan
        // because the second run showed that, without it, nothing would be sent.
        var commandToken = collector.Run([.. submit, "--command-token", "local-command-token", "--full-rescan"]);
        Assert.Equal(0, commandToken.ExitCode);
        Assert.Contains(": 4 data points, status Finalized.", commandToken.StandardOutput);
    }

    [Fact]
    public async Task SubmitWithAWrongSecretOrWithoutCredentialsSendsNothing()
    {
        await using var server = await StartServerAsync();
        var games = PublishedCollectorFixture.ToWinePath(collector.CreateGamesFolder());

        var wrongSecret = collector.Run("submit", "--base-url", server.Urls.Single(), "--submitter-key", "local-submitter", "--secret", "wrong", "--extra-root", games);
        Assert.Equal(1, wrongSecret.ExitCode);
        Assert.Contains("Submission failed: Response status code does not indicate success: 401", wrongSecret.StandardError);
        Assert.DoesNotContain("Submitted batch", wrongSecret.StandardOutput);

        // With --secret missing, argument validation fails first, so nothing at all reaches
        // standard output.
        var noCredentials = collector.Run("submit", "--base-url", server.Urls.Single(), "--submitter-key", "local-submitter", "--extra-root", games);
        Assert.Equal(1, noCredentials.ExitCode);
        Assert.Contains("submit needs --base-url, and --command-token or --submitter-key with --secret.", noCredentials.StandardError);
        Assert.Empty(noCredentials.StandardOutput);
    }

    [Fact]
    public async Task APolicyMinimumAboveTheCollectorBlocksSubmitAndOnlyWarnsScan()
    {
        // Overrides the server's policy so the minimum accepted version is 99.0, well above the
        // collector's 1.0.0.
        await using var server = await StartServerAsync("--Policy:MinimumAcceptedVersion=99.0");
        var games = PublishedCollectorFixture.ToWinePath(collector.CreateGamesFolder());

        var submit = collector.Run(["submit", "--base-url", server.Urls.Single(), "--extra-root", games, .. KeyAndSecret]);
        Assert.Equal(1, submit.ExitCode);
        Assert.Contains("Collector update required before submission. Current version: 1.0.0. Minimum accepted: 99.0.", submit.StandardError);
        Assert.DoesNotContain("Old Keep", submit.StandardOutput);

        // scan is given no credentials. It only warns about the version, and the discovered game
        // still appears in its JSON output.
        var scan = collector.Run("scan", "--base-url", server.Urls.Single(), "--extra-root", games);
        Assert.Equal(0, scan.ExitCode);
        Assert.Contains("Collector update recommended. Scan will continue.", scan.StandardError);
        Assert.Contains("\"displayName\": \"Old Keep\"", scan.StandardOutput);
    }

    /// <summary>
    /// Appends any extra configuration arguments after a loopback URL on port 0, so each test gets
    /// a free port. Callers dispose the server with await using.
    /// </summary>
    private static async Task<WebApplication> StartServerAsync(params string[] args)
    {
        var server = SelbeTiaServer.Build(["--urls", "http://127.0.0.1:0", .. args]);
        await server.StartAsync();
        return server;
    }
}
