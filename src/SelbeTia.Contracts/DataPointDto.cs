/*
 * Declares a sealed, immutable record holding one key-value data point with a score, a count, a
 * timestamp and nullable context fields.
 */
namespace SelbeTia.Contracts;

public sealed record DataPointDto(
    Guid Id,
    string Category,
    string Key,
    string Value,
    string? GameName,
    string? GameVersion,
    string? EngineName,
    string? LibraryName,
    decimal Score,
    int CorroborationCount,
    DateTimeOffset LastObservedAtUtc);
