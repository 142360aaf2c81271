/*
 * Test versions of the collector's file, known-folder and registry dependencies. TestFolder gives
 * each test a temporary directory that is deleted on dispose. TestKnownFolders answers lookups
 * from a dictionary and returns null for any kind it lacks. TestRegistryReader serves subkeys and
 * single values that a test registers up front.
 */
using SelbeTia.Collector.Core;

namespace SelbeTia.Collector.Tests;

/// <summary>
/// A temporary folder for one test, removed afterwards.
/// </summary>
internal sealed class TestFolder : IDisposable
{
    public string Root { get; } = Directory.CreateTempSubdirectory("selbetia-test-").FullName;

    /// <summary>
    /// Creates any missing levels and returns the full path, so the result can build a tree and
    /// also serve as an expected value.
    /// </summary>
    public string Folder(params string[] parts) => Directory.CreateDirectory(Path.Combine([Root, .. parts])).FullName;

    public string WriteFile(string relativePath, string content = "x")
    {
        var path = Path.Combine(Root, relativePath);
        // Creates parent folders first, so a nested path like Library/Tools/Deep/deep.exe needs
        // one call. The default content "x" is for tests that only need the file to exist.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return path;
    }

    public void Dispose() => Directory.Delete(Root, recursive: true);
}

internal sealed class TestKnownFolders(Dictionary<KnownFolderKind, string> paths) : IKnownFolderResolver
{
    public string? GetPath(KnownFolderKind folder) => paths.GetValueOrDefault(folder);
}

/// <summary>
/// Subkeys by hive and key path, and single values; names match exactly.
/// </summary>
internal sealed class TestRegistryReader : IRegistryReader
{
    private readonly Dictionary<(RegistryHiveScope, string), List<RegistrySubKey>> _subKeys = [];

    public TestRegistryReader Add(RegistryHiveScope hive, string keyPath, string name, params (string Name, string Value)[] values)
    {
        // TryAdd keeps an existing list, so repeated Add calls for one hive and key append subkeys
        // in call order. EnumerateSubKeys returns them in that same order.
        _subKeys.TryAdd((hive, keyPath), []);
        // Value names must differ within one call, because ToDictionary throws on a duplicate.
        _subKeys[(hive, keyPath)].Add(new RegistrySubKey(name, values.ToDictionary(x => x.Name, x => x.Value)));
        return this;
    }

    public Dictionary<(RegistryHiveScope, string, string), string> Values { get; } = [];

    public string? GetValue(RegistryHiveScope hive, string keyPath, string valueName) =>
        Values.GetValueOrDefault((hive, keyPath, valueName));

    /// <summary>
    /// An unknown hive and key pair gives an empty list rather than null.
    /// </summary>
    public IReadOnlyList<RegistrySubKey> EnumerateSubKeys(RegistryHiveScope hive, string keyPath) =>
        _subKeys.GetValueOrDefault((hive, keyPath)) ?? [];
}
