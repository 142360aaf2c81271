/*
 * Immutable record describing one aggregation run: start, completion and failure times, source and
 * output data point counts, status, notes and trigger source.
 */
namespace SelbeTia.Contracts;

public sealed record AggregationRunDto(
    Guid Id,
    DateTimeOffset StartedAtUtc,
    DateTimeOffset? CompletedAtUtc,
    int SourceDataPointCount,
    int DataPointCount,
    string Status,
    string Notes,
    string TriggerSource,
    DateTimeOffset? FailedAtUtc);
