/*
 * Decodes a product database file stored in protobuf wire format into a list of installed
 * products, each with a product code, an install path and an installed flag. The path overload
 * reads the whole file and hands the bytes to the span overload, which walks the top-level fields
 * and passes each length-delimited field 1 to ParseInstall. ParseInstall and its helpers descend
 * one nesting level at a time: field 2 holds the code, field 3 holds a settings message whose
 * field 1 is the path, and field 4 holds a cached state, then a base state, then a varint flag.
 * TryReadField and TryReadVarint form the shared reader, and every walk stops at the first field
 * they cannot decode.
 */
using System.Text;

namespace SelbeTia.Collector.Core;

internal static class BattleNetProductDatabase
{
    public static IReadOnlyList<BattleNetProductInstall> Parse(string databasePath)
    {
        if (!File.Exists(databasePath))
        {
            return [];
        }

        try
        {
            return Parse(File.ReadAllBytes(databasePath));
        }
        catch
        {
            return [];
        }
    }

    public static IReadOnlyList<BattleNetProductInstall> Parse(ReadOnlySpan<byte> bytes)
    {
        var installs = new List<BattleNetProductInstall>();
        var offset = 0;
        // The loop ends at the end of the buffer or at the first malformed field, and records
        // already added are kept; fields other than field 1 with wire type 2 are skipped safely
        // because TryReadField has already moved the offset past their payload.
        while (TryReadField(bytes, ref offset, out var fieldNumber, out var wireType, out var payload))
        {
            if (fieldNumber != 1 || wireType != 2)
            {
                continue;
            }

            var install = ParseInstall(payload);
            if (install is not null)
            {
                installs.Add(install);
            }
        }

        return installs;
    }

    private static BattleNetProductInstall? ParseInstall(ReadOnlySpan<byte> bytes)
    {
        string? productCode = null;
        string? installPath = null;
        bool? installed = null;

        var offset = 0;
        while (TryReadField(bytes, ref offset, out var fieldNumber, out var wireType, out var payload))
        {
            switch (fieldNumber, wireType)
            {
                case (2, 2):
                    productCode = ReadUtf8(payload);
                    break;
                case (3, 2):
                    installPath = ParseSettings(payload);
                    break;
                case (4, 2):
                    installed = ParseCachedProductState(payload);
                    break;
            }
        }

        // A record without a non-blank product code or install path is dropped, and a missing
        // install state counts as installed.
        return string.IsNullOrWhiteSpace(productCode) || string.IsNullOrWhiteSpace(installPath)
            ? null
            : new BattleNetProductInstall(productCode, installPath, installed ?? true);
    }

    private static string? ParseSettings(ReadOnlySpan<byte> bytes)
    {
        var offset = 0;
        while (TryReadField(bytes, ref offset, out var fieldNumber, out var wireType, out var payload))
        {
            if (fieldNumber == 1 && wireType == 2)
            {
                // The first matching field wins; later settings fields with the same number are
                // never read.
                return ReadUtf8(payload);
            }
        }

        return null;
    }

    private static bool? ParseCachedProductState(ReadOnlySpan<byte> bytes)
    {
        var offset = 0;
        while (TryReadField(bytes, ref offset, out var fieldNumber, out var wireType, out var payload))
        {
            if (fieldNumber == 3 && wireType == 2)
            {
                return ParseBaseProductState(payload);
            }
        }

        return null;
    }

    private static bool? ParseBaseProductState(ReadOnlySpan<byte> bytes)
    {
        var offset = 0;
        while (TryReadField(bytes, ref offset, out var fieldNumber, out var wireType, out var payload))
        {
            if (fieldNumber == 1 && wireType == 0)
            {
                // The payload holds the raw varint bytes rather than the decoded value, so only
                // the first byte is tested: 0x00 gives false and 0x01 gives true, and any
                // multi-byte value has its continuation bit set in that first byte, so it also
                // reads as true.
                return payload.Length > 0 && payload[0] != 0;
            }
        }

        return null;
    }

    private static bool TryReadField(
        ReadOnlySpan<byte> bytes,
        ref int offset,
        out int fieldNumber,
        out int wireType,
        out ReadOnlySpan<byte> payload)
    {
        fieldNumber = 0;
        wireType = 0;
        payload = default;
        if (!TryReadVarint(bytes, ref offset, out var tag))
        {
            return false;
        }

        // The tag packs the field number above three bits of wire type: for example, tag 0x0A
        // gives field 1 with wire type 2, and tag 0x22 gives field 4 with wire type 2.
        fieldNumber = (int)(tag >> 3);
        wireType = (int)(tag & 0x7);
        switch (wireType)
        {
            case 0:
            {
                // For varints the payload spans the encoded bytes, with the continuation bits
                // still in them, because the caller decodes them itself.
                var start = offset;
                if (!TryReadVarint(bytes, ref offset, out _))
                {
                    return false;
                }

                payload = bytes[start..offset];
                return true;
            }
            case 1:
                // Wire type 1 is a fixed eight-byte value; a truncated value ends the walk rather
                // than reading past the buffer.
                if (offset + sizeof(ulong) > bytes.Length)
                {
                    return false;
                }

                payload = bytes[offset..(offset + sizeof(ulong))];
                offset += sizeof(ulong);
                return true;
            case 2:
            {
                if (!TryReadVarint(bytes, ref offset, out var payloadLength))
                {
                    return false;
                }

                // The length is checked against int range before the cast, so a huge value cannot
                // wrap to a negative slice length, and then against the bytes left, so no sum can
                // overflow.
                if (payloadLength > int.MaxValue || (int)payloadLength > bytes.Length - offset)
                {
                    return false;
                }

                payload = bytes.Slice(offset, (int)payloadLength);
                offset += (int)payloadLength;
                return true;
            }
            case 5:
                // Wire type 5 is a fixed four-byte value and gets the same bounds check as the
                // eight-byte case.
                if (offset + sizeof(uint) > bytes.Length)
                {
                    return false;
                }

                payload = bytes[offset..(offset + sizeof(uint))];
                offset += sizeof(uint);
                return true;
            default:
                // Any other wire type, including the group markers 3 and 4, cannot be skipped
                // without knowing its length, so it ends the walk.
                return false;
        }
    }

    private static bool TryReadVarint(ReadOnlySpan<byte> bytes, ref int offset, out ulong value)
    {
        value = 0;
        // Each byte adds its low seven bits, least significant group first, and the shift limit
        // caps a varint at ten bytes: for example, 0xAC 0x02 gives 0x2C + (2 << 7) = 44 + 256 =
        // 300.
        for (var shift = 0; offset < bytes.Length && shift < 64; shift += 7)
        {
            var current = bytes[offset++];
            value |= (ulong)(current & 0x7F) << shift;
            if ((current & 0x80) == 0)
            {
                return true;
            }
        }

        // Reaching this point means the buffer ran out or the ten-byte cap was hit while the
        // continuation bit was still set; the offset has moved anyway, but every caller stops on
        // false.
        value = 0;
        return false;
    }

    private static string? ReadUtf8(ReadOnlySpan<byte> bytes)
    {
        // Encoding.UTF8 replaces invalid byte sequences with U+FFFD instead of throwing, so
        // malformed text still yields a string.
        return Encoding.UTF8.GetString(bytes);
    }
}

internal sealed record BattleNetProductInstall(string ProductCode, string InstallPath, bool Installed);
