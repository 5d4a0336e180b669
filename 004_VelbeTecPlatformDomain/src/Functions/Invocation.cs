namespace VelbeTec.Platform.Domain.Functions;

using VelbeTec.Platform.Domain.Common;

/// <summary>One recorded run of a function on a replica.</summary>
public class Invocation : Entity
{
}
