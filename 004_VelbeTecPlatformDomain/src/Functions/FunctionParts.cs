namespace VelbeTec.Platform.Domain.Functions;

/// <summary>A secret the function declares, and whether it is set.</summary>
public class SecretBinding
{
}

/// <summary>An environment variable of the function: manifest value, or an operator's override.</summary>
public class EnvVar
{
}

/// <summary>An alert rule on the function and whether it is firing.</summary>
public class AlertRule
{
}

/// <summary>One deployed version of the function.</summary>
public class VersionRef
{
}
