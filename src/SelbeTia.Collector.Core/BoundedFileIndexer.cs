/*
 * Builds a capped list of file entries for a discovered game by walking its install folder, some
 * likely engine and content subfolders, and the game's related directories. CreateAsync queues
 * these roots with the install path first and drops missing or repeated ones. It then hands each
 * root to the recursive IndexDirectory. One visited set and one file list are shared across all
 * roots, so a directory already reached from an earlier root is skipped. The walk runs
 * synchronously, and the result is returned as an already-completed task.
 */
using System.Runtime.Versioning;

namespace SelbeTia.Collector.Core;

[SupportedOSPlatform("windows")]
public sealed class BoundedFileIndexer : IBoundedFileIndexer
{
    /// <summary>
    /// Counted across all roots together and checked before each root, each file and each child
    /// directory, so the list stops at 5000.
    /// </summary>
    private const int MaxFiles = 5000;
    /// <summary>
    /// Depth restarts at 0 for each queued root, so a root and its descendants down to depth 8 are
    /// read, which is nine levels.
    /// </summary>
    private const int MaxDepth = 8;
    /// <summary>
    /// 64 MiB; it is not used during the walk and is only passed on to the BoundedFileIndex.
    /// </summary>
    private const long MaxBytesRead = 64L * 1024L * 1024L;

    public Task<BoundedFileIndex> CreateAsync(DiscoveredGame game, CancellationToken cancellationToken)
    {
        var files = new List<IndexedFile>(capacity: 512);
        // Full paths compared case-insensitively, as Windows paths are.
        var visitedDirectories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Queue order matters: with the shared visited set, whichever root reaches a directory
        // first is the one that indexes it.
        var queue = new Queue<string>(
            GetPriorityRoots(game)
                .Where(Directory.Exists)
                .Distinct(StringComparer.OrdinalIgnoreCase));

        while (queue.Count > 0 && files.Count < MaxFiles)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var directoryPath = queue.Dequeue();
            IndexDirectory(directoryPath, 0, game.InstallPath, visitedDirectories, files, cancellationToken);
        }

        return Task.FromResult(new BoundedFileIndex(game.InstallPath, files, MaxBytesRead));
    }

    private static IEnumerable<string> GetPriorityRoots(DiscoveredGame game)
    {
        yield return game.InstallPath;

        foreach (var candidate in EnumerateHotChildren(game.InstallPath))
        {
            yield return candidate;
        }

        foreach (var directory in game.RelatedDirectories)
        {
            yield return directory;
        }
    }

    /// <summary>
    /// Yields direct children of the install path that are named like engine or content folders
    /// (for example "Game_Data" matches by suffix), then Content\Paks if it exists.
    /// </summary>
    private static IEnumerable<string> EnumerateHotChildren(string installPath)
    {
        var candidateNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Binaries",
            "Content",
            "Engine",
            "MonoBleedingEdge"
        };

        if (!Directory.Exists(installPath))
        {
            yield break;
        }

        foreach (var directory in Directory.EnumerateDirectories(installPath))
        {
            var name = Path.GetFileName(directory);

            if (candidateNames.Contains(name) ||
                name.EndsWith("_Data", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(name, "Paks", StringComparison.OrdinalIgnoreCase) ||
                directory.EndsWith($"{Path.DirectorySeparatorChar}Content{Path.DirectorySeparatorChar}Paks", StringComparison.OrdinalIgnoreCase))
            {
                yield return directory;
            }
        }

        var contentPaks = Path.Combine(installPath, "Content", "Paks");
        if (Directory.Exists(contentPaks))
        {
            yield return contentPaks;
        }
    }

    private static void IndexDirectory(
        string directoryPath,
        int depth,
        string installRoot,
        HashSet<string> visitedDirectories,
        List<IndexedFile> files,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (depth > MaxDepth || files.Count >= MaxFiles)
        {
            return;
        }

        // Normalised before the visited check so differently written paths to one folder share a
        // single key.
        var normalizedDirectory = Path.GetFullPath(directoryPath);
        // Add returns false for a repeat, which stops cycles and double indexing.
        if (!visitedDirectories.Add(normalizedDirectory))
        {
            return;
        }

        // Any failure while listing this folder abandons the rest of it silently, but files
        // already added stay in the list.
        try
        {
            var directoryInfo = new DirectoryInfo(normalizedDirectory);
            // Junctions and symbolic links are not followed, but the folder is already marked
            // visited, so it is not tried again.
            if ((directoryInfo.Attributes & FileAttributes.ReparsePoint) != 0)
            {
                return;
            }

            // Files of a folder are listed before its subfolders, which are then walked
            // depth-first.
            foreach (var filePath in Directory.EnumerateFiles(normalizedDirectory))
            {
                if (files.Count >= MaxFiles)
                {
                    return;
                }

                // A file whose details cannot be read is skipped, and the rest of the folder
                // continues.
                try
                {
                    var fileInfo = new FileInfo(filePath);
                    // The trailing separator stops a sibling such as C:\Games\Foo2 counting as
                    // inside C:\Games\Foo. Files outside the install root, for example from
                    // related directories, keep only their file name.
                    var relativePath = fileInfo.FullName.StartsWith(installRoot.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
                        ? Path.GetRelativePath(installRoot, fileInfo.FullName)
                        : fileInfo.Name;

                    files.Add(new IndexedFile(
                        fileInfo.FullName,
                        relativePath,
                        fileInfo.Name,
                        fileInfo.Length,
                        fileInfo.LastWriteTimeUtc.Ticks));
                }
                catch
                {
                }
            }

            foreach (var childDirectory in Directory.EnumerateDirectories(normalizedDirectory))
            {
                if (files.Count >= MaxFiles)
                {
                    return;
                }

                IndexDirectory(childDirectory, depth + 1, installRoot, visitedDirectories, files, cancellationToken);
            }
        }
        catch
        {
        }
    }
}
