namespace VelbeTec.Platform.Domain.Analytics;

/// <summary>One source-to-destination field mapping of a forwarding rule.</summary>
public class MappingEntry
{
    public string Src { get; set; } = string.Empty;
    public string Dst { get; set; } = string.Empty;
}
