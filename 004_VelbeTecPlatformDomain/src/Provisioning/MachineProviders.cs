/*
 * Lists the accepted machine provider keys; IsKnown matches one exactly and case-sensitively, and
 * returns false for null.
 */
namespace VelbeTec.Platform.Domain.Provisioning;

public static class MachineProviders
{
    public const string Vultr = "vultr";
    public const string InMemory = "in-memory";

    public static readonly string[] All = { Vultr, InMemory };

    public static bool IsKnown(string provider) => provider != null && Array.IndexOf(All, provider) >= 0;
}
