/*
 * Detects graphics APIs and middleware libraries in two passes that append to one list. The first
 * pass matches the name of every indexed file against a fixed table. The second reads the import
 * tables of the main executable and a few nearby DLLs through PortableExecutableImportInspector.
 * Import hits get slightly lower confidence and a heuristic prefixed with "import:". The same
 * library can be reported several times, once per matching file or importing binary.
 */
using SelbeTia.Collector.Core;
using SelbeTia.Contracts;

namespace SelbeTia.Collector.Analyzers;

public sealed class GraphicsMiddlewareAnalyzer : IGameAnalyzer
{
    /// <summary>
    /// File-name table keyed case-insensitively; the recorded heuristic is the lower-cased file
    /// name, so Galaxy64.dll gives heuristic "galaxy64.dll".
    /// </summary>
    private static readonly IReadOnlyDictionary<string, (string Category, string Key, string Value, string? Library, decimal Confidence)> KnownFiles =
        new Dictionary<string, (string Category, string Key, string Value, string? Library, decimal Confidence)>(StringComparer.OrdinalIgnoreCase)
        {
            ["d3d11.dll"] = ("GraphicsApi", "graphics.api", "Direct3D 11", null, 0.60m),
            ["vulkan-1.dll"] = ("GraphicsApi", "graphics.api", "Vulkan", null, 0.60m),
            ["opengl32.dll"] = ("GraphicsApi", "graphics.api", "OpenGL", null, 0.55m),
            ["openvr_api.dll"] = ("Library", "library.name", "OpenVR", "OpenVR", 0.65m),
            ["openxr_loader.dll"] = ("Library", "library.name", "OpenXR", "OpenXR", 0.65m),
            ["EOSSDK-Win64-Shipping.dll"] = ("Library", "library.name", "Epic Online Services", "Epic Online Services", 0.65m),
            ["steam_api64.dll"] = ("Library", "library.name", "Steamworks", "Steamworks", 0.65m),
            ["Galaxy64.dll"] = ("Library", "library.name", "GOG Galaxy", "GOG Galaxy", 0.65m),
            ["bink2w64.dll"] = ("Library", "library.name", "Bink 2", "Bink 2", 0.60m),
        };

    /// <summary>
    /// Import table, also case-insensitive; it holds only Library entries and names the file table
    /// lacks, such as steam_api.dll and the fmod modules.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, (string Value, string Library, decimal Confidence)> KnownImports =
        new Dictionary<string, (string Value, string Library, decimal Confidence)>(StringComparer.OrdinalIgnoreCase)
        {
            ["steam_api.dll"] = ("Steamworks", "Steamworks", 0.58m),
            ["steam_api64.dll"] = ("Steamworks", "Steamworks", 0.58m),
            ["EOSSDK-Win32-Shipping.dll"] = ("Epic Online Services", "Epic Online Services", 0.56m),
            ["EOSSDK-Win64-Shipping.dll"] = ("Epic Online Services", "Epic Online Services", 0.56m),
            ["openvr_api.dll"] = ("OpenVR", "OpenVR", 0.57m),
            ["openxr_loader.dll"] = ("OpenXR", "OpenXR", 0.57m),
            ["fmod.dll"] = ("FMOD", "FMOD", 0.55m),
            ["fmod64.dll"] = ("FMOD", "FMOD", 0.55m),
            ["fmodstudio.dll"] = ("FMOD", "FMOD", 0.55m),
            ["fmodstudio64.dll"] = ("FMOD", "FMOD", 0.55m),
            ["bink2w32.dll"] = ("Bink 2", "Bink 2", 0.54m),
            ["bink2w64.dll"] = ("Bink 2", "Bink 2", 0.54m),
        };

    public Task<IReadOnlyList<ObservedDataPointDto>> AnalyzeAsync(GameAnalysisContext context, CancellationToken cancellationToken)
    {
        List<ObservedDataPointDto> observations = [];
        foreach (IndexedFile file in context.FileIndex.Files)
        {
            // An exact table match wins, so the fmod prefix fallback below only sees names that
            // are not in the table.
            if (KnownFiles.TryGetValue(file.Name, out (string Category, string Key, string Value, string? Library, decimal Confidence) metadata))
            {
                observations.Add(AnalyzerDataPointFactory.Create(
                    context.Game,
                    "graphics-middleware",
                    file.Name.ToLowerInvariant(),
                    metadata.Category,
                    metadata.Key,
                    metadata.Value,
                    metadata.Confidence,
                    file.Path,
                    metadata.Library));
            }
            else if (file.Name.StartsWith("fmod", StringComparison.OrdinalIgnoreCase) &&
                     file.Name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
            {
                // Any fmod*.dll, for example fmodstudio64.dll, is reported as FMOD at 0.60, above
                // the 0.55 the same module gets as an import.
                observations.Add(AnalyzerDataPointFactory.Create(context.Game, "graphics-middleware", "fmod", "Library", "library.name", "FMOD", 0.60m, file.Path, "FMOD"));
            }
        }

        // Imports are read only from the chosen executable and at most 16 DLLs, which bounds the
        // file reads per game.
        foreach (IndexedFile executable in SelectPortableExecutableCandidates(context.FileIndex))
        {
            foreach (string importedModule in PortableExecutableImportInspector.ReadImportedModules(context.FileIndex, executable.Path))
            {
                if (KnownImports.TryGetValue(importedModule, out (string Value, string Library, decimal Confidence) metadata))
                {
                    observations.Add(AnalyzerDataPointFactory.Create(
                        context.Game,
                        "graphics-middleware",
                        $"import:{importedModule.ToLowerInvariant()}",
                        "Library",
                        "library.name",
                        metadata.Value,
                        metadata.Confidence,
                        executable.Path,
                        metadata.Library));
                }
            }
        }

        return Task.FromResult<IReadOnlyList<ObservedDataPointDto>>(observations);
    }

    /// <summary>
    /// The shallowest .exe is the primary one, with ties broken by case-insensitive relative path,
    /// so Game.exe at depth 0 beats Binaries\Win64\Game.exe at depth 2. Qualifying DLLs are ordered
    /// the same way and cut to 16.
    /// </summary>
    private static IReadOnlyList<IndexedFile> SelectPortableExecutableCandidates(BoundedFileIndex fileIndex)
    {
        IndexedFile? primaryExecutable = fileIndex.FindFilesByExtension(".exe")
            .OrderBy(static x => GetPathDepth(x.RelativePath))
            .ThenBy(static x => x.RelativePath, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();

        if (primaryExecutable is null)
        {
            return [];
        }

        // A root-level file has an empty directory name, and a null result is coalesced to empty
        // as well, so a root executable matches root DLLs.
        string executableDirectory = Path.GetDirectoryName(primaryExecutable.RelativePath) ?? string.Empty;
        IReadOnlyList<IndexedFile> nearbyLibraries = fileIndex.FindFilesByExtension(".dll")
            .Where(file => IsSelectedNearbyDll(file, executableDirectory))
            .OrderBy(static file => GetPathDepth(file.RelativePath))
            .ThenBy(static file => file.RelativePath, StringComparer.OrdinalIgnoreCase)
            .Take(16)
            .ToArray();

        // The primary executable always comes first, so its import hits are added before any
        // library's.
        return
        [
            primaryExecutable,
            ..nearbyLibraries,
        ];
    }

    /// <summary>
    /// A DLL qualifies if it is in the executable's own directory, if its directory path starts
    /// with "Binaries", or if its depth is 2 or less. With the executable at the root,
    /// Plugins\x64\a.dll (depth 2) qualifies but Plugins\x64\sub\a.dll (depth 3) does not.
    /// </summary>
    private static bool IsSelectedNearbyDll(IndexedFile file, string executableDirectory)
    {
        string fileDirectory = Path.GetDirectoryName(file.RelativePath) ?? string.Empty;
        if (string.Equals(fileDirectory, executableDirectory, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return fileDirectory.StartsWith("Binaries", StringComparison.OrdinalIgnoreCase) ||
               GetPathDepth(file.RelativePath) <= 2;
    }

    /// <summary>
    /// Depth is the count of separators of either kind, so a root-level file has depth 0.
    /// </summary>
    private static int GetPathDepth(string relativePath)
    {
        return relativePath.Count(static ch => ch == Path.DirectorySeparatorChar || ch == Path.AltDirectorySeparatorChar);
    }
}
