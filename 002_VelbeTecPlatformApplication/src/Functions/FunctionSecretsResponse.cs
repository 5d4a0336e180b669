/*
 * Wraps a read-only string-to-string map of secrets for a response.
 */
using System.Collections.Generic;

namespace VelbeTec.Platform.Application.Functions;

public sealed record FunctionSecretsResponse(IReadOnlyDictionary<string, string> Secrets);
