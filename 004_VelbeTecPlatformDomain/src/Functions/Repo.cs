namespace VelbeTec.Platform.Domain.Functions;

using VelbeTec.Platform.Domain.Common;

/// <summary>The source repository connected to a project (at most one per project).</summary>
public class Repo : Entity
{
}
