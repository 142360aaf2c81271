/*
 * Resolves known user and system folders to paths on Windows, first through the shell known-folder
 * API and otherwise through .NET special folders. Each enum kind maps to a known-folder GUID. A
 * successful native call returns a COM-allocated string, which is copied and then freed. If the
 * call fails, the switch builds the path from Environment folders, deriving LocalLow and Saved
 * Games from the user profile.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace SelbeTia.Collector.Core;

[SupportedOSPlatform("windows")]
public sealed class WindowsKnownFolderResolver : IKnownFolderResolver
{
    /// <summary>
    /// Every KnownFolderKind has an entry, and its GUID is what is passed to SHGetKnownFolderPath.
    /// </summary>
    private static readonly IReadOnlyDictionary<KnownFolderKind, Guid> KnownFolders = new Dictionary<KnownFolderKind, Guid>
    {
        [KnownFolderKind.ProgramFiles] = new("905e63b6-c1bf-494e-b29c-65b732d3d21a"),
        [KnownFolderKind.ProgramFilesX86] = new("7c5a40ef-a0fb-4bfc-874a-c0f2e0b9fa8e"),
        [KnownFolderKind.ProgramData] = new("62ab5d82-fdc1-4dc3-a9dd-070d1d495d97"),
        [KnownFolderKind.LocalAppData] = new("f1b32785-6fba-4fcf-9d55-7b8e7f157091"),
        [KnownFolderKind.LocalLow] = new("a520a1a4-1780-4ff6-bd18-167343c5af16"),
        [KnownFolderKind.RoamingAppData] = new("3eb685db-65f9-4cf6-a03a-e3ef65729f3d"),
        [KnownFolderKind.Documents] = new("fdd39ad0-238f-46af-adb4-6c85480369c7"),
        [KnownFolderKind.SavedGames] = new("4c5c32ff-bb9d-43b0-b5b4-2d72e54eaaa4"),
        [KnownFolderKind.PublicDocuments] = new("ed4824af-dce4-45a8-81e2-fc7965083634"),
    };

    public string? GetPath(KnownFolderKind folder)
    {
        // Off Windows every kind resolves to null, and the fallbacks below are not reached.
        if (!OperatingSystem.IsWindows())
        {
            return null;
        }

        // Flags of 0 and a null token request the current user's folder with default behavior, and
        // a return value of 0 means success.
        if (KnownFolders.TryGetValue(folder, out var knownFolder) &&
            SHGetKnownFolderPath(knownFolder, 0, IntPtr.Zero, out var pathPointer) == 0)
        {
            try
            {
                return Marshal.PtrToStringUni(pathPointer);
            }
            finally
            {
                // The shell allocates the string with the COM task allocator, so it is released
                // here after the managed copy is made.
                Marshal.FreeCoTaskMem(pathPointer);
            }
        }

        // Reached when the native call fails. LocalLow and Saved Games have no SpecialFolder
        // value, so they are built under the user profile; for example a profile of C:\Users\x
        // gives C:\Users\x\AppData\LocalLow.
        return folder switch
        {
            KnownFolderKind.ProgramFiles => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            KnownFolderKind.ProgramFilesX86 => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
            KnownFolderKind.ProgramData => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            KnownFolderKind.LocalAppData => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            KnownFolderKind.LocalLow => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "AppData", "LocalLow"),
            KnownFolderKind.RoamingAppData => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            KnownFolderKind.Documents => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            KnownFolderKind.SavedGames => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Saved Games"),
            KnownFolderKind.PublicDocuments => Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
            _ => null,
        };
    }

    /// <summary>
    /// Returns an HRESULT; the Guid is marshaled as a pointer because the API takes the folder id
    /// by reference.
    /// </summary>
    [DllImport("shell32.dll")]
    private static extern int SHGetKnownFolderPath(
        [MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
        uint dwFlags,
        IntPtr hToken,
        out IntPtr ppszPath);
}
