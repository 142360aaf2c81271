/*
 * Finds Ubisoft game installs in the Windows registry. It first builds a map from normalized
 * install path to those uninstall entries that mention Ubisoft or Uplay in their publisher,
 * uninstall, icon or source values. It then walks the launcher Installs keys in both hives and
 * both registry views, taking each existing InstallDir, and names each game from the launcher
 * values, then the matching uninstall entry, then the subkey name. Every uninstall entry is also
 * merged on its own, so installs known only to Windows uninstall data still appear;
 * DiscoveryHelpers.MergeGame decides how records for the same game combine.
 */
using System.Runtime.Versioning;

namespace SelbeTia.Collector.Core;

[SupportedOSPlatform("windows")]
public sealed class UbisoftInstallSource : IGameInstallSource
{
    /// <summary>
    /// Both the 32-bit redirected view and the native view are listed, so installs recorded under
    /// either one are found.
    /// </summary>
    private static readonly string[] LauncherRegistryRoots =
    [
        @"SOFTWARE\WOW6432Node\Ubisoft\Launcher\Installs",
        @"SOFTWARE\Ubisoft\Launcher\Installs"
    ];

    private const string UninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

    private readonly IRegistryReader _registryReader;
    private readonly RelatedDirectoryResolver _relatedDirectoryResolver;

    public UbisoftInstallSource(IRegistryReader registryReader, RelatedDirectoryResolver relatedDirectoryResolver)
    {
        _registryReader = registryReader;
        _relatedDirectoryResolver = relatedDirectoryResolver;
    }

    public Task<IReadOnlyList<DiscoveredGame>> DiscoverAsync(CancellationToken cancellationToken)
    {
        var games = new Dictionary<string, DiscoveredGame>(StringComparer.OrdinalIgnoreCase);
        // The uninstall map is built first so each launcher entry can borrow a display name and an
        // extra evidence path when its install path matches.
        var uninstallFallbacks = BuildUbisoftUninstallFallbacks();

        // LocalMachine is scanned before CurrentUser, which sets the order in which records reach
        // MergeGame.
        foreach (var hive in new[] { RegistryHiveScope.LocalMachine, RegistryHiveScope.CurrentUser })
        {
            foreach (var registryRoot in LauncherRegistryRoots)
            {
                foreach (var subKey in _registryReader.EnumerateSubKeys(hive, registryRoot))
                {
                    var installDir = GetValue(subKey, "InstallDir");
                    // A launcher entry whose directory is missing or no longer exists is skipped.
                    if (string.IsNullOrWhiteSpace(installDir) || !Directory.Exists(installDir))
                    {
                        continue;
                    }

                    // The path is normalized the same way as the uninstall keys, and the map
                    // ignores case, so matching launcher and uninstall entries meet on the same
                    // key.
                    var normalizedInstallPath = Path.GetFullPath(installDir);
                    uninstallFallbacks.TryGetValue(normalizedInstallPath, out var uninstallFallback);
                    // Name priority: the launcher's DisplayName, then GameName, then the uninstall
                    // entry's name, and finally the subkey name itself.
                    var displayName = DiscoveryHelpers.FirstNonEmpty(
                        GetValue(subKey, "DisplayName"),
                        GetValue(subKey, "GameName"),
                        uninstallFallback?.DisplayName,
                        subKey.Name);

                    // Each evidence path records the hive, the registry root and the subkey name,
                    // plus the uninstall key when one matched.
                    string[] evidencePaths = uninstallFallback is null
                        ? [$"{hive}:{registryRoot}\\{subKey.Name}"]
                        : [$"{hive}:{registryRoot}\\{subKey.Name}", uninstallFallback.EvidencePath];

                    DiscoveryHelpers.MergeGame(
                        games,
                        DiscoveryHelpers.CreateGame(
                            displayName,
                            normalizedInstallPath,
                            "ubisoft",
                            "launcher-registry",
                            evidencePaths,
                            _relatedDirectoryResolver.GetRelatedDirectories(displayName, normalizedInstallPath)));
                }
            }
        }

        // Uninstall entries are merged even when a launcher entry already used them, this time
        // with the source "uninstall-fallback".
        foreach (var uninstallFallback in uninstallFallbacks.Values)
        {
            DiscoveryHelpers.MergeGame(
                games,
                DiscoveryHelpers.CreateGame(
                    uninstallFallback.DisplayName,
                    uninstallFallback.InstallPath,
                    "ubisoft",
                    "uninstall-fallback",
                    [uninstallFallback.EvidencePath],
                    _relatedDirectoryResolver.GetRelatedDirectories(uninstallFallback.DisplayName, uninstallFallback.InstallPath)));
        }

        // All the work finishes before returning, so the task is already complete.
        return Task.FromResult<IReadOnlyList<DiscoveredGame>>(games.Values.ToArray());
    }

    private IReadOnlyDictionary<string, UbisoftUninstallFallback> BuildUbisoftUninstallFallbacks()
    {
        // TryAdd keeps the first entry for each path, so a LocalMachine uninstall entry beats a
        // CurrentUser entry with the same install location.
        var fallbacksByInstallPath = new Dictionary<string, UbisoftUninstallFallback>(StringComparer.OrdinalIgnoreCase);
        foreach (var hive in new[] { RegistryHiveScope.LocalMachine, RegistryHiveScope.CurrentUser })
        {
            foreach (var subKey in _registryReader.EnumerateSubKeys(hive, UninstallKeyPath))
            {
                var installLocation = GetValue(subKey, "InstallLocation");
                var displayName = DiscoveryHelpers.FirstNonEmpty(
                    GetValue(subKey, "DisplayName"),
                    subKey.Name);
                // An entry is kept only if it has a name, has an install location that exists, and
                // carries a Ubisoft marker.
                if (string.IsNullOrWhiteSpace(displayName) ||
                    string.IsNullOrWhiteSpace(installLocation) ||
                    !Directory.Exists(installLocation) ||
                    !LooksLikeUbisoftEntry(subKey))
                {
                    continue;
                }

                var normalizedInstallPath = Path.GetFullPath(installLocation);
                fallbacksByInstallPath.TryAdd(
                    normalizedInstallPath,
                    new UbisoftUninstallFallback(displayName, normalizedInstallPath, $"{hive}:{UninstallKeyPath}\\{subKey.Name}"));
            }
        }

        return fallbacksByInstallPath;
    }

    private static bool LooksLikeUbisoftEntry(RegistrySubKey subKey)
    {
        // One marked value among the four is enough, and the checks stop at the first match.
        return ContainsUbisoftMarker(GetValue(subKey, "Publisher")) ||
               ContainsUbisoftMarker(GetValue(subKey, "UninstallString")) ||
               ContainsUbisoftMarker(GetValue(subKey, "DisplayIcon")) ||
               ContainsUbisoftMarker(GetValue(subKey, "InstallSource"));
    }

    private static bool ContainsUbisoftMarker(string? value)
    {
        // The match is a case-insensitive substring test, so a publisher such as "Ubisoft
        // Entertainment" or an uninstall path that contains an "Uplay" folder both count.
        return !string.IsNullOrWhiteSpace(value) &&
               (value.Contains("Ubisoft", StringComparison.OrdinalIgnoreCase) ||
                value.Contains("Uplay", StringComparison.OrdinalIgnoreCase));
    }

    private static string? GetValue(RegistrySubKey subKey, string name)
    {
        // A missing value becomes null, which the IsNullOrWhiteSpace checks in this class treat as
        // absent.
        return subKey.Values.TryGetValue(name, out var value) ? value : null;
    }

    private sealed record UbisoftUninstallFallback(string DisplayName, string InstallPath, string EvidencePath);
}
