namespace VelbeTec.Platform.Domain.Functions;

using VelbeTec.Platform.Domain.Common;

/// <summary>Binds a git branch of the project to the environment its pushes deploy to.</summary>
public class BranchEnvBinding : Entity
{
}
