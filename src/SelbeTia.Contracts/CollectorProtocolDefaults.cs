/*
 * Holds the collector protocol version; as a const string, referencing assemblies compile its
 * value in, so changing it means rebuilding them.
 */
namespace SelbeTia.Contracts;

public static class CollectorProtocolDefaults
{
    public const string Version = "2";
}
