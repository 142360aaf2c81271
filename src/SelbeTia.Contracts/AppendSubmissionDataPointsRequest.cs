/*
 * Immutable request record holding a read-only list of observed data points.
 */
namespace SelbeTia.Contracts;

public sealed record AppendSubmissionDataPointsRequest(IReadOnlyList<ObservedDataPointDto> DataPoints);
