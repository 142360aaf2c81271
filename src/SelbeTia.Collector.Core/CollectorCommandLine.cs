/*
 * Turns a raw argument array into a command name plus an options object. Parse first picks the
 * command from the leading argument, then scans what remains for known flags, and the returned
 * record pairs the two.
 */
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
    /// Submitting needs a base URL plus either a command token alone or both a submitter key and a
    /// secret; whitespace-only values count as missing.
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
        var (command, optionArgs) = ParseCommand(args);
        var options = ParseOptions(optionArgs);
        return new CollectorCommandLine(command, options);
    }

    private static (string Command, string[] Args) ParseCommand(string[] args)
    {
        if (args.Length == 0)
        {
            // With no arguments the command defaults to scan with all options unset.
            return ("scan", []);
        }

        // The command match ignores case. An unrecognized first word is not consumed, so
        // ["--full-rescan"] yields "scan" with that flag still parsed.
        var first = args[0].ToLowerInvariant();
        if (first is "scan" or "submit" or "version")
        {
            return (first, args.Skip(1).ToArray());
        }

        return ("scan", args);
    }

    private static CollectorCliOptions ParseOptions(string[] args)
    {
        var options = new CollectorCliOptions();

        for (var i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--full-rescan":
                    options.FullRescan = true;
                    break;

                // A value flag takes the next argument only if one exists, so a trailing
                // "--base-url" is ignored, like unknown arguments. Repeated flags keep the last
                // value, except --extra-root, which accumulates.
                case "--base-url" when i + 1 < args.Length:
                    options.BaseUrl = args[++i];
                    break;

                case "--extra-root" when i + 1 < args.Length:
                    options.ExtraRoots.Add(args[++i]);
                    break;

                case "--submitter-key" when i + 1 < args.Length:
                    options.SubmitterKey = args[++i];
                    break;

                case "--secret" when i + 1 < args.Length:
                    options.Secret = args[++i];
                    break;

                case "--command-token" when i + 1 < args.Length:
                    options.CommandToken = args[++i];
                    break;

            }
        }

        return options;
    }
}
