/*
 * Holds a fixed list of file entries under a root path and answers case-insensitive lookups by
 * name, by extension or by a caller's predicate. Reads go through TryReadBytes, which accepts only
 * paths that are in the list and charges every successful read against one byte budget for the
 * whole instance, so once the budget is spent, later reads fail. CreateFingerprint hashes each
 * entry's relative path, length and last write time, so a change to any of them changes the
 * digest.
 */
using System.Security.Cryptography;
using System.Text;

namespace SelbeTia.Collector.Core;

public sealed class BoundedFileIndex
{
    private readonly string _rootPath;
    private readonly IReadOnlyList<IndexedFile> _files;
    private readonly long _maxBytesRead;
    /// <summary>
    /// This is the running total of bytes actually read; it only grows, and it is compared with
    /// _maxBytesRead before each read.
    /// </summary>
    private long _bytesRead;

    internal BoundedFileIndex(string rootPath, IReadOnlyList<IndexedFile> files, long maxBytesRead)
    {
        _rootPath = rootPath;
        _files = files;
        _maxBytesRead = maxBytesRead;
    }

    public IReadOnlyList<IndexedFile> Files => _files;

    public string RootPath => _rootPath;

    public IEnumerable<IndexedFile> FindFilesByName(string fileName)
    {
        return _files.Where(x => string.Equals(x.Name, fileName, StringComparison.OrdinalIgnoreCase));
    }

    public IndexedFile? FindFirstByName(string fileName)
    {
        return FindFilesByName(fileName).FirstOrDefault();
    }

    public IEnumerable<IndexedFile> FindFilesByExtension(string extension)
    {
        return _files.Where(x => string.Equals(Path.GetExtension(x.Name), extension, StringComparison.OrdinalIgnoreCase));
    }

    public IEnumerable<IndexedFile> FindFiles(Func<IndexedFile, bool> predicate)
    {
        return _files.Where(predicate);
    }

    public bool TryReadBytes(string path, int maxBytes, out byte[] bytes)
    {
        return TryReadBytes(path, 0, maxBytes, out bytes);
    }

    public bool TryReadBytes(string path, long offset, int maxBytes, out byte[] bytes)
    {
        bytes = [];
        // Only paths in the index can be read; any other path is refused before the disk is
        // touched.
        var indexedFile = _files.FirstOrDefault(x => string.Equals(x.Path, path, StringComparison.OrdinalIgnoreCase));
        if (indexedFile is null)
        {
            return false;
        }

        // A negative offset counts as zero here and skips the seek below, so the read starts at
        // the beginning of the file; for example, Length 100 with offset 40 leaves 60 bytes
        // available.
        var availableBytes = indexedFile.Length - Math.Max(offset, 0);
        if (availableBytes <= 0)
        {
            return false;
        }

        // The size is capped by the request, by the bytes left according to the indexed length,
        // and by int range: with maxBytes 4096 and 60 available, it reads 60.
        var bytesToRead = Math.Min(maxBytes, (int)Math.Min(availableBytes, int.MaxValue));
        if (_bytesRead + bytesToRead > _maxBytesRead)
        {
            return false;
        }

        try
        {
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            if (offset > 0)
            {
                stream.Seek(offset, SeekOrigin.Begin);
            }

            bytes = new byte[bytesToRead];
            // A single Read call may return fewer bytes than asked for, for example when the file
            // has shrunk since it was indexed; the array is trimmed to the count rather than read
            // again.
            var totalRead = stream.Read(bytes, 0, bytesToRead);
            if (totalRead < bytesToRead)
            {
                Array.Resize(ref bytes, totalRead);
            }

            // Only bytes actually read are charged, even though the budget check above used the
            // requested size.
            _bytesRead += totalRead;
            return true;
        }
        catch
        {
            bytes = [];
            return false;
        }
    }

    public string CreateFingerprint()
    {
        // Sorting without regard to case, converting backslashes to slashes and upper-casing the
        // paths means that separator or case differences alone leave the digest unchanged; each
        // line looks like "DIR/FILE.BIN|123|ticks".
        var lines = _files
            .OrderBy(x => x.RelativePath, StringComparer.OrdinalIgnoreCase)
            .Select(x => $"{x.RelativePath.Replace('\\', '/').ToUpperInvariant()}|{x.Length}|{x.LastWriteTimeUtcTicks}");
        var payload = string.Join('\n', lines);
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(payload));
        // A 32-byte SHA-256 digest becomes 64 lower-case hex characters.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }
}

public sealed record IndexedFile(
    string Path,
    string RelativePath,
    string Name,
    long Length,
    long LastWriteTimeUtcTicks);
