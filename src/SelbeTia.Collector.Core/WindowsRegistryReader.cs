/*
 * Reads the Windows registry for the collector: either one string value, or every subkey of a key
 * with all of its values turned into strings. Keys are opened read-only under the local machine or
 * current user hive and disposed after each call.
 */
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace SelbeTia.Collector.Core;

[SupportedOSPlatform("windows")]
public sealed class WindowsRegistryReader : IRegistryReader
{
    public string? GetValue(RegistryHiveScope hive, string keyPath, string valueName)
    {
        using var key = OpenKey(hive, keyPath);
        // A missing key or a non-string value, such as a DWORD, yields null.
        return key?.GetValue(valueName) as string;
    }

    public IReadOnlyList<RegistrySubKey> EnumerateSubKeys(RegistryHiveScope hive, string keyPath)
    {
        using var key = OpenKey(hive, keyPath);
        if (key is null)
        {
            return Array.Empty<RegistrySubKey>();
        }

        var result = new List<RegistrySubKey>();
        foreach (var subKeyName in key.GetSubKeyNames())
        {
            // A subkey for which OpenSubKey returns null is skipped, and the rest of the
            // enumeration continues.
            using var subKey = key.OpenSubKey(subKeyName);
            if (subKey is null)
            {
                continue;
            }

            // Each value is converted with ToString, so a DWORD of 1 becomes "1", and lookups into
            // the result ignore case.
            var values = subKey.GetValueNames()
                .ToDictionary(valueName => valueName, valueName => subKey.GetValue(valueName)?.ToString(), StringComparer.OrdinalIgnoreCase);
            result.Add(new RegistrySubKey(subKeyName, values));
        }

        return result;
    }

    /// <summary>
    /// Any other hive value opens nothing, which both public methods treat as a missing key.
    /// </summary>
    private static RegistryKey? OpenKey(RegistryHiveScope hive, string keyPath) =>
        hive switch
        {
            RegistryHiveScope.LocalMachine => Registry.LocalMachine.OpenSubKey(keyPath),
            RegistryHiveScope.CurrentUser => Registry.CurrentUser.OpenSubKey(keyPath),
            _ => null,
        };
}
