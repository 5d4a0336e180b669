namespace VelbeTec.Platform.Domain.Analytics;

/// <summary>One source-to-destination field mapping of a forwarding rule.</summary>
public class MappingEntry
{
}
