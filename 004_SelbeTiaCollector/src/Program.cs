using System.Runtime.Versioning;
using System.Text.Json;
using SelbeTia.Collector.Analyzers;
using SelbeTia.Collector.Core;

namespace SelbeTia.Collector;

/// <summary>
/// The collector's start: parses the command line, creates the Windows discovery sources, the file
/// indexer and the analyzers, and runs the chosen command.
/// </summary>
[SupportedOSPlatform("windows")]
public static class Program
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    public static async Task<int> Main(string[] args)
    {
        var commandLine = CollectorCommandLineParser.Parse(args);
        var metadata = new CollectorRuntimeMetadataProvider(
            AppContext.BaseDirectory,
            CollectorRuntimeMetadataProvider.GetAssemblyVersion(typeof(Program).Assembly)).Load();

        if (commandLine.Command == "version")
        {
            Console.WriteLine($"SelbeTia collector {metadata.Version} (protocol {metadata.ProtocolVersion}, channel {metadata.Channel}, package {metadata.PackageSha256})");
            return 0;
        }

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
                new ExtraRootInstallSource(new CollectorScanOptions { ExtraRoots = commandLine.Options.ExtraRoots }, relatedDirectoryResolver),
            ]),
            new BoundedFileIndexer(),
            [new GraphicsMiddlewareAnalyzer(), new DotNetRuntimeAnalyzer(), new VersionAnalyzer()]);

        var results = await pipeline.ScanAsync(CancellationToken.None);
        Console.WriteLine(JsonSerializer.Serialize(results, JsonOptions));
        return 0;
    }
}
