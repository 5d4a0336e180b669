namespace VelbeTec.Platform.Application.Abstractions;

/// <summary>
/// Marks an interface or one invocable method as example-runtime-locked:
/// its catalog definition MUST be a <c>SystemManaged</c> delivery example and an
/// <c>ExampleOperator</c> caller can reach it.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Interface, Inherited = true)]
public sealed class ExampleLockedAttribute : Attribute;

/// <summary>
/// Per-method marker that opts a method back out of <see cref="ExampleLockedAttribute"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class ExampleAllowedAttribute : Attribute;
