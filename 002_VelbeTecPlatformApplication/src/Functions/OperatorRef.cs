/*
 * Carries an operator's id, name and email as one immutable record.
 */
using VelbeTec.Platform.Domain.Functions;

namespace VelbeTec.Platform.Application.Functions;

public sealed record OperatorRef(string Id, string Name, string Email);
