/*
 * Reports one .NET/Mono runtime data point as soon as any indexed .dll or .exe of the game parses
 * as a managed assembly. It checks at most the first 500 candidates in index order and stops at
 * the first hit.
 */
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using SelbeTia.Collector.Core;
using SelbeTia.Contracts;

namespace SelbeTia.Collector.Analyzers;

public sealed class DotNetRuntimeAnalyzer : IGameAnalyzer
{
    public Task<IReadOnlyList<ObservedDataPointDto>> AnalyzeAsync(GameAnalysisContext context, CancellationToken cancellationToken)
    {
        foreach (IndexedFile file in context.FileIndex.FindFiles(static file =>
                     file.Name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ||
                     file.Name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)).Take(500))
        {
            // Each candidate gets its own stream and PE reader, disposed before the next one, so a
            // failed parse only skips that file.
            try
            {
                using FileStream stream = File.OpenRead(file.Path);
                using PEReader peReader = new(stream);
                // HasMetadata is false for native binaries, and IsAssembly also rejects metadata
                // that has no assembly definition, such as a netmodule.
                if (peReader.HasMetadata && peReader.GetMetadataReader().IsAssembly)
                {
                    return Task.FromResult<IReadOnlyList<ObservedDataPointDto>>([
                        AnalyzerDataPointFactory.Create(context.Game, "dotnet-runtime", "clr-metadata", "Runtime", "runtime.dotnet", ".NET/Mono", 0.80m, file.Path),
                    ]);
                }
            }
            catch
            {
                // Unmanaged or unreadable binaries are skipped.
            }
        }

        // No managed assembly among the checked candidates, including an empty index, yields an
        // empty list.
        return Task.FromResult<IReadOnlyList<ObservedDataPointDto>>([]);
    }
}
