/*
 * Result of the scan planner: whether to scan a game, and a readable reason.
 */
namespace SelbeTia.Collector.Core;

public sealed record CollectorScanDecision(
    bool ShouldScan,
    string Reason);
