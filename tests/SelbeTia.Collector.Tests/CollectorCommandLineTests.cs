/*
 * Pins the command-line rules. The command word matches in any case. An unrecognized first
 * argument leaves the command as scan and is read as an option. A repeated --base-url keeps its
 * last value while --extra-root collects every value. A value option with nothing after it stays
 * null.
 */
using SelbeTia.Collector.Core;

namespace SelbeTia.Collector.Tests;

public sealed class CollectorCommandLineTests
{
    [Fact]
    public void ParseReadsTheCommandInAnyCaseAndTheOptionsByTheirRules()
    {
        Assert.Equal("submit", CollectorCommandLineParser.Parse(["SUBMIT"]).Command);
        Assert.Equal("version", CollectorCommandLineParser.Parse(["Version"]).Command);

        var unknownFirst = CollectorCommandLineParser.Parse(["--full-rescan"]);
        Assert.Equal("scan", unknownFirst.Command);
        Assert.True(unknownFirst.Options.FullRescan);

        var options = CollectorCommandLineParser.Parse(
            ["scan", "--base-url", "http://a", "--extra-root", "C:\\One", "--base-url", "http://b", "--extra-root", "C:\\Two", "--secret"]).Options;
        Assert.Equal("http://b", options.BaseUrl);
        Assert.Equal(["C:\\One", "C:\\Two"], options.ExtraRoots);
        Assert.Null(options.Secret);
        Assert.False(options.FullRescan);
    }

    [Fact]
    public void SubmitCredentialsNeedTheBaseUrlAndATokenOrAKeyWithASecret()
    {
        static bool Complete(string? baseUrl, string? commandToken, string? key, string? secret) =>
            new CollectorCliOptions { BaseUrl = baseUrl, CommandToken = commandToken, SubmitterKey = key, Secret = secret }.HasCompleteSubmitCredentials;

        Assert.True(Complete("http://a", "token", null, null));
        Assert.True(Complete("http://a", null, "key", "secret"));
        Assert.False(Complete("http://a", null, "key", null));
        // Whitespace-only values count as missing, for the token and the secret alike.
        Assert.False(Complete("http://a", " ", "key", " "));
        Assert.False(Complete(" ", "token", "key", "secret"));
    }
}
