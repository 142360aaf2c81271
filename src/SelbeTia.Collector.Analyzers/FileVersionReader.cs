/*
 * Puts the version-resource read behind an interface so VersionAnalyzer can take another reader,
 * and keeps only the product and file version strings.
 */
using System.Diagnostics;

namespace SelbeTia.Collector.Analyzers;

internal interface IFileVersionReader
{
    FileVersionMetadata Read(string executablePath);
}

internal sealed record FileVersionMetadata(string? ProductVersion, string? FileVersion);

internal sealed class FileVersionReader : IFileVersionReader
{
    public FileVersionMetadata Read(string executablePath)
    {
        FileVersionInfo info = FileVersionInfo.GetVersionInfo(executablePath);
        return new FileVersionMetadata(info.ProductVersion, info.FileVersion);
    }
}
