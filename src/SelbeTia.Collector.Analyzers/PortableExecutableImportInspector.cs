/*
 * Lists the module names a PE file imports by reading only bounded slices through the file index.
 * It reads the first 16 KB for the headers, then the section holding the import directory and any
 * section holding a name, each capped at 512 KB. During one call, sections are cached by raw-data
 * offset so names in an already loaded section need no new read. Names are deduplicated
 * case-insensitively, and any exception returns an empty list, dropping names already found.
 */
using System.Buffers.Binary;
using System.Collections.Immutable;
using System.Reflection.PortableExecutable;
using System.Text;
using SelbeTia.Collector.Core;

namespace SelbeTia.Collector.Analyzers;

internal static class PortableExecutableImportInspector
{
    private const int MaxHeaderBytes = 16 * 1024;
    private const int MaxSectionBytes = 512 * 1024;
    /// <summary>
    /// Caps the descriptor walk when no all-zero terminator is reached.
    /// </summary>
    private const int MaxImportDescriptors = 128;
    /// <summary>
    /// Longer names are cut to 260 bytes rather than rejected.
    /// </summary>
    private const int MaxNameBytes = 260;

    public static IReadOnlyList<string> ReadImportedModules(BoundedFileIndex fileIndex, string path)
    {
        if (!fileIndex.TryReadBytes(path, MaxHeaderBytes, out byte[] header) || header.Length == 0)
        {
            return [];
        }

        try
        {
            using MemoryStream stream = new(header, writable: false);
            using PEReader reader = new(stream);
            PEHeaders headers = reader.PEHeaders;
            DirectoryEntry importDirectory = headers.PEHeader?.ImportTableDirectory ?? default;
            // A zero RVA or size means there is no import table to walk.
            if (importDirectory.RelativeVirtualAddress == 0 || importDirectory.Size == 0)
            {
                return [];
            }

            Dictionary<int, byte[]> sectionCache = [];
            if (!TryLoadSection(headers.SectionHeaders, importDirectory.RelativeVirtualAddress, fileIndex, path, sectionCache, out SectionHeader section, out byte[] sectionBytes))
            {
                return [];
            }

            // Converts the directory RVA into an offset within the loaded section bytes; checked
            // arithmetic turns overflow into an exception that the catch absorbs.
            int importOffset = checked(importDirectory.RelativeVirtualAddress - section.VirtualAddress);
            HashSet<string> imports = new(StringComparer.OrdinalIgnoreCase);
            for (int descriptorIndex = 0; descriptorIndex < MaxImportDescriptors; descriptorIndex++)
            {
                // Import descriptors are 20 bytes each with the name RVA in bytes 12 to 15, so
                // descriptor 3 starts at importOffset + 60.
                int descriptorOffset = importOffset + (descriptorIndex * 20);
                // A descriptor that falls outside the loaded bytes, including one beyond the 512
                // KB cap, ends the walk.
                if (descriptorOffset < 0 || descriptorOffset + 20 > sectionBytes.Length)
                {
                    break;
                }

                ReadOnlySpan<byte> descriptor = sectionBytes.AsSpan(descriptorOffset, 20);
                uint nameRva = BinaryPrimitives.ReadUInt32LittleEndian(descriptor[12..16]);
                // An all-zero descriptor terminates the import table.
                if (descriptor.SequenceEqual(new byte[20]))
                {
                    break;
                }

                // The name may lie in another section, which this lookup then loads and caches;
                // unreadable or blank names are skipped without ending the walk.
                if (nameRva != 0 && TryReadNullTerminatedAscii(headers.SectionHeaders, (int)nameRva, fileIndex, path, sectionCache, out string? name) &&
                    !string.IsNullOrWhiteSpace(name))
                {
                    imports.Add(name);
                }
            }

            return imports.ToArray();
        }
        catch
        {
            return [];
        }
    }

    /// <summary>
    /// Picks the first section whose virtual range, sized by the larger of virtual and raw size,
    /// contains the RVA. VirtualAddress 0x2000 with sizes 0x1000 and 0x1200 covers RVAs 0x2000
    /// through 0x31FF.
    /// </summary>
    private static bool TryLoadSection(
        ImmutableArray<SectionHeader> sections,
        int rva,
        BoundedFileIndex fileIndex,
        string path,
        IDictionary<int, byte[]> sectionCache,
        out SectionHeader section,
        out byte[] sectionBytes)
    {
        section = default;
        sectionBytes = [];
        foreach (SectionHeader candidate in sections)
        {
            int virtualEnd = candidate.VirtualAddress + Math.Max(candidate.VirtualSize, candidate.SizeOfRawData);
            if (rva < candidate.VirtualAddress || rva >= virtualEnd)
            {
                continue;
            }

            section = candidate;
            if (!sectionCache.TryGetValue(candidate.PointerToRawData, out byte[]? cached))
            {
                // Reads at most 512 KB from the start of the section's raw data; a failed or empty
                // read resets both outputs and reports failure.
                int length = Math.Min(MaxSectionBytes, candidate.SizeOfRawData);
                if (!fileIndex.TryReadBytes(path, candidate.PointerToRawData, length, out sectionBytes) || sectionBytes.Length == 0)
                {
                    section = default;
                    sectionBytes = [];
                    return false;
                }

                sectionCache[candidate.PointerToRawData] = sectionBytes;
            }
            else
            {
                sectionBytes = cached;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Resolves an RVA to section bytes and decodes up to 260 non-zero bytes as ASCII, stopping at
    /// a zero byte, the cap or the end of the loaded bytes.
    /// </summary>
    private static bool TryReadNullTerminatedAscii(
        ImmutableArray<SectionHeader> sections,
        int rva,
        BoundedFileIndex fileIndex,
        string path,
        IDictionary<int, byte[]> sectionCache,
        out string? value)
    {
        value = null;
        if (!TryLoadSection(sections, rva, fileIndex, path, sectionCache, out SectionHeader section, out byte[] sectionBytes))
        {
            return false;
        }

        // The offset can lie past the loaded bytes when the section is larger than what the read
        // returned.
        int offset = checked(rva - section.VirtualAddress);
        if (offset < 0 || offset >= sectionBytes.Length)
        {
            return false;
        }

        int length = 0;
        while (offset + length < sectionBytes.Length && length < MaxNameBytes && sectionBytes[offset + length] != 0)
        {
            length++;
        }

        // An RVA that points straight at a zero byte gives no name and counts as failure.
        if (length == 0)
        {
            return false;
        }

        value = Encoding.ASCII.GetString(sectionBytes, offset, length);
        return true;
    }
}
