namespace VelbeTec.Platform.Domain.Functions;

using VelbeTec.Platform.Domain.Common;

/// <summary>A platform region functions can run in.</summary>
public class Region : Entity
{
}
