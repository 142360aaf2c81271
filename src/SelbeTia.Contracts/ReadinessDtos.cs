/*
 * Records for a readiness report: an overall flag, a version string and named per-check results
 * with detail text.
 */
namespace SelbeTia.Contracts;

public sealed record ReadinessCheckDto(string Name, bool IsReady, string Detail);

public sealed record ReadinessStatusDto(
    bool IsReady,
    IReadOnlyList<ReadinessCheckDto> Checks,
    string Version);
