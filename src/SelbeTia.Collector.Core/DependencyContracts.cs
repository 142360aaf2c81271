/*
 * Declares the abstractions the collector works through: registry reads limited to two hives,
 * known-folder lookup by an enum kind, game discovery, per-game analysis into observed data
 * points, and bounded file indexing per discovered game. The two enums fix which hives and folders
 * a caller can ask for, and the Windows classes below implement the registry and folder lookups.
 */
using SelbeTia.Contracts;

namespace SelbeTia.Collector.Core;

public interface IRegistryReader
{
    /// <summary>
    /// The Windows implementation returns null when the key is missing or the value is not a
    /// string.
    /// </summary>
    string? GetValue(RegistryHiveScope hive, string keyPath, string valueName);

    /// <summary>
    /// The Windows implementation returns an empty list when the key cannot be opened.
    /// </summary>
    IReadOnlyList<RegistrySubKey> EnumerateSubKeys(RegistryHiveScope hive, string keyPath);
}

public interface IKnownFolderResolver
{
    string? GetPath(KnownFolderKind folder);
}

public interface IGameLocator
{
    Task<IReadOnlyList<DiscoveredGame>> DiscoverAsync(CancellationToken cancellationToken);
}

public interface IGameInstallSource
{
    Task<IReadOnlyList<DiscoveredGame>> DiscoverAsync(CancellationToken cancellationToken);
}

public interface IGameAnalyzer
{
    Task<IReadOnlyList<ObservedDataPointDto>> AnalyzeAsync(GameAnalysisContext context, CancellationToken cancellationToken);
}

public interface IBoundedFileIndexer
{
    Task<BoundedFileIndex> CreateAsync(DiscoveredGame game, CancellationToken cancellationToken);
}

public enum RegistryHiveScope
{
    LocalMachine,
    CurrentUser,
}

public enum KnownFolderKind
{
    ProgramFiles,
    ProgramFilesX86,
    ProgramData,
    LocalAppData,
    LocalLow,
    RoamingAppData,
    Documents,
    SavedGames,
    PublicDocuments,
}
