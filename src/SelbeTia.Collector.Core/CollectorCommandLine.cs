namespace SelbeTia.Collector.Core;

public sealed record CollectorCommandLine(string Command, CollectorCliOptions Options);

public sealed class CollectorCliOptions
{
    public string? BaseUrl { get; set; }
    public string? SubmitterKey { get; set; }
    public string? Secret { get; set; }
    public string? CommandToken { get; set; }
    public bool FullRescan { get; set; }

    /// <summary>
    /// A command token alone is enough; otherwise both key and secret are needed, and the server
    /// address is always required. Whitespace-only values count as missing.
    /// </summary>
    public bool HasCompleteSubmitCredentials =>
        !string.IsNullOrWhiteSpace(BaseUrl)
        && (!string.IsNullOrWhiteSpace(CommandToken)
            || (!string.IsNullOrWhiteSpace(SubmitterKey) && !string.IsNullOrWhiteSpace(Secret)));

    public List<string> ExtraRoots { get; } = [];
}

public static class CollectorCommandLineParser
{
    public static CollectorCommandLine Parse(string[] args)
    {
        var (command, parseArgs) = ParseCommand(args);
        var options = ParseOptions(parseArgs);
        return new CollectorCommandLine(command, options);
    }

    private static (string Command, string[] Args) ParseCommand(string[] args)
    {
        if (args.Length == 0)
        {
            return ("scan", []);
        }

        // The command word matches in any case, but option names below are case-sensitive.
        var first = args[0].ToLowerInvariant();
        if (first is "scan" or "submit" or "version")
        {
            return (first, args.Skip(1).ToArray());
        }

        // An unrecognized first word is kept as an option, so "--full-rescan" alone runs a scan.
        return ("scan", args);
    }

    private static CollectorCliOptions ParseOptions(IEnumerable<string> args)
    {
        var options = new CollectorCliOptions();
        var plain = args.ToArray();

        for (var i = 0; i < plain.Length; i++)
        {
            // Unknown arguments match no case and are ignored.
            switch (plain[i])
            {
                case "--full-rescan":
                    options.FullRescan = true;
                    break;

                // A value option given last has no value and is skipped. Repeated options keep the
                // last value, except --extra-root, which accumulates.
                case "--base-url" when i + 1 < plain.Length:
                    options.BaseUrl = plain[++i];
                    break;

                case "--extra-root" when i + 1 < plain.Length:
                    options.ExtraRoots.Add(plain[++i]);
                    break;

                case "--submitter-key" when i + 1 < plain.Length:
                    options.SubmitterKey = plain[++i];
                    break;

                case "--secret" when i + 1 < plain.Length:
                    options.Secret = plain[++i];
                    break;

                case "--command-token" when i + 1 < plain.Length:
                    options.CommandToken = plain[++i];
                    break;

            }
        }

        return options;
    }
}
