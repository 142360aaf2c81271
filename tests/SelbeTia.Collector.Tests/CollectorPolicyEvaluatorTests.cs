/*
 * Pins how the collector weighs the server policy against its own metadata, version 1.2.0 on
 * protocol 2. For a submission, a protocol mismatch or a version below the minimum blocks. A
 * version below the recommended one blocks an unattended run but turns an interactive one into a
 * preview scan. A scan only warns in those same cases, and a null or satisfied policy gives
 * nothing at all.
 */
using SelbeTia.Collector.Core;
using SelbeTia.Contracts;

namespace SelbeTia.Collector.Tests;

public sealed class CollectorPolicyEvaluatorTests
{
    private static readonly CollectorRuntimeMetadata Metadata = new("1.2.0", "2", "dev", "dev");

    private static CollectorPolicyDto Policy(string protocol = "2", string minimum = "1.0", string recommended = "1.0") =>
        new(protocol, minimum, recommended, "", "", "stable", "");

    [Fact]
    public void SubmissionBlocksOnProtocolOrMinimumAndPreviewsBelowRecommendedWhenInteractive()
    {
        var protocol = CollectorPolicyEvaluator.EvaluateSubmission(Metadata, Policy(protocol: "3"), interactive: true);
        Assert.True(protocol.ShouldBlock);
        Assert.Contains("protocol mismatch", protocol.Message);

        // 1.2.0 is below the 1.3 minimum.
        var minimum = CollectorPolicyEvaluator.EvaluateSubmission(Metadata, Policy(minimum: "1.3", recommended: "1.4"), interactive: true);
        Assert.True(minimum.ShouldBlock);
        Assert.Contains("update required before submission", minimum.Message);

        // Unattended: blocked, with no warning and no preview.
        var unattended = CollectorPolicyEvaluator.EvaluateSubmission(Metadata, Policy(recommended: "1.3"), interactive: false);
        Assert.Equal((true, false, false), (unattended.ShouldBlock, unattended.ShouldWarn, unattended.SwitchToPreviewScan));

        var interactive = CollectorPolicyEvaluator.EvaluateSubmission(Metadata, Policy(recommended: "1.3"), interactive: true);
        // Interactive: not blocked, and Program prints a scan instead of submitting.
        Assert.Equal((false, false, true), (interactive.ShouldBlock, interactive.ShouldWarn, interactive.SwitchToPreviewScan));

        foreach (var allowed in new[] { CollectorPolicyEvaluator.EvaluateSubmission(Metadata, null, false), CollectorPolicyEvaluator.EvaluateSubmission(Metadata, Policy(), false) })
        {
            Assert.Equal((false, false, false, ""), (allowed.ShouldBlock, allowed.ShouldWarn, allowed.SwitchToPreviewScan, allowed.Message));
        }
    }

    [Fact]
    public void ScanOnlyWarnsOnTheSameCases()
    {
        foreach (var policy in new[] { Policy(protocol: "3"), Policy(minimum: "1.3", recommended: "1.4"), Policy(recommended: "1.3") })
        {
            var decision = CollectorPolicyEvaluator.EvaluateScan(Metadata, policy);
            Assert.Equal((false, true, false), (decision.ShouldBlock, decision.ShouldWarn, decision.SwitchToPreviewScan));
            Assert.NotEmpty(decision.Message);
        }

        Assert.False(CollectorPolicyEvaluator.EvaluateScan(Metadata, null).ShouldWarn);
        Assert.False(CollectorPolicyEvaluator.EvaluateScan(Metadata, Policy()).ShouldWarn);
    }

    [Fact]
    public void IsOlderThanIgnoresASuffixAndNeverCallsABlankOrUnparsableVersionOlder()
    {
        // The suffix is dropped before comparing, so 1.2.2-beta counts as 1.2.2 and is older than
        // 1.2.3. 1.2.3-beta is not older than 1.2.3, unlike semantic-version precedence, where a
        // prerelease ranks lower.
        Assert.True(CollectorPolicyEvaluator.IsOlderThan("1.2.2-beta", "1.2.3"));
        Assert.False(CollectorPolicyEvaluator.IsOlderThan("1.2.3-beta", "1.2.3"));
        // When either side is blank or doesn't parse, the answer is false, so a "dev" build is
        // never held back for its version.
        Assert.False(CollectorPolicyEvaluator.IsOlderThan("1.0", " "));
        Assert.False(CollectorPolicyEvaluator.IsOlderThan("dev", "9.0"));
        Assert.False(CollectorPolicyEvaluator.IsOlderThan("1.0", "latest"));
    }
}
