namespace VelbeTec.Platform.Domain.Functions;

using VelbeTec.Platform.Domain.Common;

/// <summary>A platform region functions can run in.</summary>
public class Region : Entity
{
    public string Code { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public string Continent { get; set; } = string.Empty;
    public double Lon { get; set; }
    public double Lat { get; set; }
    public bool Enabled { get; set; }
}
