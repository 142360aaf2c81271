/*
 * Checks that runtime metadata comes from version.json in the given folder when the file exists.
 * Missing fields fall back one at a time to the constructor's version and channel, protocol "2"
 * and package "dev". The assembly version also drops everything from the "+" on.
 */
using System.Reflection;
using System.Reflection.Emit;
using SelbeTia.Collector.Core;

namespace SelbeTia.Collector.Tests;

public sealed class CollectorRuntimeMetadataProviderTests
{
    [Fact]
    public void LoadFallsBackWithoutAVersionFileAndFieldByFieldForAPartialOne()
    {
        using var folder = new TestFolder();
        var provider = new CollectorRuntimeMetadataProvider(folder.Root, "3.1.0", "beta");
        Assert.Equal(new CollectorRuntimeMetadata("3.1.0", "2", "dev", "beta"), provider.Load());

        folder.WriteFile("version.json", """{ "version": "4.0.0", "packageSha256": "abc" }""");
        // The file sets no protocol or channel, so those keep "2" and "beta".
        Assert.Equal(new CollectorRuntimeMetadata("4.0.0", "2", "abc", "beta"), provider.Load());
    }

    [Fact]
    public void GetAssemblyVersionDropsTheBuildMetadata()
    {
        // A dynamic assembly carries the informational version attribute without any file on disk.
        var assembly = AssemblyBuilder.DefineDynamicAssembly(
            new AssemblyName("Versioned"),
            AssemblyBuilderAccess.Run,
            [new CustomAttributeBuilder(typeof(AssemblyInformationalVersionAttribute).GetConstructor([typeof(string)])!, ["1.4.0+abc123"])]);

        Assert.Equal("1.4.0", CollectorRuntimeMetadataProvider.GetAssemblyVersion(assembly));
    }
}
