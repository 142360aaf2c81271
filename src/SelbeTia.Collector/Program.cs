/*
 * Parses the arguments, loads the runtime metadata and then takes one of three paths. "version"
 * prints that metadata and returns before any discovery source is built. "submit" exchanges
 * credentials for a token, checks the server policy, asks the scan planner which discovered games
 * to analyze, uploads their data points as one batch and saves the new per-game state. Any other
 * command scans every discovered game and prints the results as indented JSON. One pipeline, made
 * of the install sources, the bounded file indexer and three analyzers, serves both the scan and
 * the submit path; 0 means success and 1 a refused or failed submission.
 */
using System.Runtime.Versioning;
using System.Text.Json;
using SelbeTia.Collector.Analyzers;
using SelbeTia.Collector.Core;
using SelbeTia.Contracts;

namespace SelbeTia.Collector;

/// <summary>
/// The collector's start: parses the command line, creates the Windows discovery sources, the file
/// indexer and the analyzers, and runs the chosen command.
/// </summary>
[SupportedOSPlatform("windows")]
public static class Program
{
    /// <summary>
    /// Web defaults give camelCase property names, which readers of the output expect: the start
    /// tests look up "displayName", "dataPoints" and "evidence".
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    public static async Task<int> Main(string[] args)
    {
        var commandLine = CollectorCommandLineParser.Parse(args);
        var options = commandLine.Options;
        // Loaded before the command is chosen because both the version line and the policy checks
        // need it. The assembly version is the fallback when no version file gives one; the
        // metadata provider tests show that fallback.
        var metadata = new CollectorRuntimeMetadataProvider(
            AppContext.BaseDirectory,
            CollectorRuntimeMetadataProvider.GetAssemblyVersion(typeof(Program).Assembly)).Load();

        // The parser lowercases the command, so "Version" or "VERSION" also matches this exact
        // comparison.
        if (commandLine.Command == "version")
        {
            Console.WriteLine($"SelbeTia collector {metadata.Version} (protocol {metadata.ProtocolVersion}, channel {metadata.Channel}, package {metadata.PackageSha256})");
            return 0;
        }

        // One resolver and one registry reader are shared by every source. The known-folder
        // resolver is also handed to SubmitAsync to locate the state file.
        var knownFolderResolver = new WindowsKnownFolderResolver();
        var registryReader = new WindowsRegistryReader();
        var relatedDirectoryResolver = new RelatedDirectoryResolver(knownFolderResolver);
        var pipeline = new CollectionPipeline(
            new WindowsGameLocator(
            [
                new SteamInstallSource(knownFolderResolver, registryReader, relatedDirectoryResolver),
                new EpicInstallSource(knownFolderResolver, relatedDirectoryResolver),
                new GogInstallSource(registryReader, relatedDirectoryResolver),
                new UbisoftInstallSource(registryReader, relatedDirectoryResolver),
                new UninstallRegistryInstallSource(registryReader, relatedDirectoryResolver),
                new ExtraRootInstallSource(new CollectorScanOptions { ExtraRoots = options.ExtraRoots }, relatedDirectoryResolver),
            ]),
            new BoundedFileIndexer(),
            [new GraphicsMiddlewareAnalyzer(), new DotNetRuntimeAnalyzer(), new VersionAnalyzer()]);

        // No cancellation is wired up, so a submit runs until it finishes or fails.
        if (commandLine.Command == "submit")
        {
            return await SubmitAsync(options, metadata, pipeline, knownFolderResolver, CancellationToken.None);
        }

        // Without a base URL the scan runs with no server contact at all.
        if (!string.IsNullOrWhiteSpace(options.BaseUrl))
        {
            // Scanning is never blocked: a policy that can't be fetched is reported and the scan
            // goes on.
            try
            {
                using var httpClient = CreateHttpClient(options.BaseUrl);
                var policy = await new SelbeTiaApiClient(httpClient).GetPolicyAsync(CancellationToken.None);
                // The scan evaluation can only warn; the policy tests show it never blocks or
                // switches mode.
                var decision = CollectorPolicyEvaluator.EvaluateScan(metadata, policy);
                if (decision.ShouldWarn)
                {
                    Console.Error.WriteLine(decision.Message);
                }
            }
            catch (Exception exception) when (exception is HttpRequestException or JsonException)
            {
                Console.Error.WriteLine($"Collector policy could not be fetched: {exception.Message}");
            }
        }

        WriteScan(await pipeline.ScanAsync(CancellationToken.None));
        return 0;
    }

    /// <summary>
    /// The state file is written only after the batch is finalized. A failure at any earlier step
    /// returns 1 with the old state untouched, so the next run plans the same games again.
    /// </summary>
    private static async Task<int> SubmitAsync(
        CollectorCliOptions options,
        CollectorRuntimeMetadata metadata,
        CollectionPipeline pipeline,
        IKnownFolderResolver knownFolderResolver,
        CancellationToken cancellationToken)
    {
        // The command-line tests show what counts as complete: a non-blank base URL plus either a
        // command token, or a key together with a secret. Returning here avoids any network use.
        if (!options.HasCompleteSubmitCredentials)
        {
            Console.Error.WriteLine("submit needs --base-url, and --command-token or --submitter-key with --secret.");
            return 1;
        }

        // The credentials check above has already required a non-blank base URL.
        using var httpClient = CreateHttpClient(options.BaseUrl!);
        var client = new SelbeTiaApiClient(httpClient);
        try
        {
            // A command token, when present, takes precedence over key and secret. The
            // null-forgiving operators on key and secret rely on the credentials check having
            // required both when no command token is given.
            var token = string.IsNullOrWhiteSpace(options.CommandToken)
                ? await client.ExchangeTokenAsync(new TokenExchangeRequest(options.SubmitterKey!, options.Secret!, Environment.MachineName, metadata.ProtocolVersion), cancellationToken)
                : await client.ExchangeCommandTokenAsync(new CollectorCommandTokenExchangeRequest(options.CommandToken, Environment.MachineName, metadata.ProtocolVersion), cancellationToken);

            var policy = await client.GetPolicyAsync(cancellationToken);
            // With redirected input the run counts as unattended. The policy tests show that a
            // version below the recommended one then blocks, instead of switching to a preview.
            var decision = CollectorPolicyEvaluator.EvaluateSubmission(metadata, policy, interactive: !Console.IsInputRedirected);
            // The message is printed even when the decision neither blocks nor previews.
            if (!string.IsNullOrEmpty(decision.Message))
            {
                Console.Error.WriteLine(decision.Message);
            }

            if (decision.ShouldBlock)
            {
                return 1;
            }

            // A preview prints a full scan and returns 0 without sending anything or touching the
            // saved state.
            if (decision.SwitchToPreviewScan)
            {
                WriteScan(await pipeline.ScanAsync(cancellationToken));
                return 0;
            }

            var stateStore = new CollectorStateStore(CollectorStateStore.GetDefaultPath(knownFolderResolver));
            var state = await stateStore.LoadAsync(cancellationToken);
            var results = new List<ScanResult>();
            foreach (var game in await pipeline.DiscoverAsync(cancellationToken))
            {
                var fileIndex = await pipeline.CreateFileIndexAsync(game, cancellationToken);
                // Matching by install path ignores case, the same way UpdateState replaces
                // entries.
                var priorState = state.Games.FirstOrDefault(x => string.Equals(x.InstallPath, game.InstallPath, StringComparison.OrdinalIgnoreCase));
                // The submitter key comes from the token response, not the options. A
                // command-token run therefore compares against the key the server returned.
                var scanDecision = CollectorScanPlanner.ShouldScan(priorState, fileIndex.CreateFingerprint(), metadata, options.BaseUrl!, token.SubmitterKey, options.FullRescan);
                Console.WriteLine($"{game.DisplayName}: {scanDecision.Reason}");
                if (scanDecision.ShouldScan)
                {
                    // The index made for the fingerprint is reused for the analysis, so each
                    // game's files are indexed once.
                    results.Add(await pipeline.AnalyzeAsync(game, fileIndex, cancellationToken));
                }
            }

            var dataPoints = results.SelectMany(x => x.DataPoints).ToArray();
            // Returning here also skips saving state, so analyzed games that produced no points
            // are planned again next run.
            if (dataPoints.Length == 0)
            {
                Console.WriteLine("Nothing to send.");
                return 0;
            }

            // Each run uses a fresh client batch key: "N" formats the Guid as 32 hex digits
            // without hyphens.
            var batch = await client.CreateBatchAsync(
                token,
                new CreateSubmissionBatchRequest(Guid.NewGuid().ToString("N"), metadata.ProtocolVersion, metadata.Version, metadata.PackageSha256, metadata.Channel),
                cancellationToken);
            await client.AppendDataPointsAsync(token, batch.Id, new AppendSubmissionDataPointsRequest(dataPoints), cancellationToken);
            var status = await client.FinalizeAsync(token, batch.Id, cancellationToken);
            Console.WriteLine($"Submitted batch {status.BatchId}: {status.DataPointCount} data points, status {status.Status}.");

            // Every analyzed game gets a state entry, including games whose analysis produced no
            // data points.
            foreach (var result in results)
            {
                state = CollectorScanPlanner.UpdateState(
                    state,
                    new CollectorGameState(result.Game.InstallPath, result.Fingerprint, metadata.PackageSha256, DateTimeOffset.UtcNow, batch.Id, options.BaseUrl, token.SubmitterKey));
            }

            await stateStore.SaveAsync(state, cancellationToken);
            return 0;
        }
        catch (Exception exception) when (exception is HttpRequestException or JsonException)
        {
            Console.Error.WriteLine($"Submission failed: {exception.Message}");
            return 1;
        }
    }

    private static HttpClient CreateHttpClient(string baseUrl) =>
        new() { BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/") };

    private static void WriteScan(IReadOnlyList<ScanResult> results)
    {
        Console.WriteLine(JsonSerializer.Serialize(results, JsonOptions));
    }
}
