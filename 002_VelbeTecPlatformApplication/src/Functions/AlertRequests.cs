/*
 * Carries alert input; creation defaults Enabled to true, while an update's nullable Enabled lets
 * a request omit it.
 */
namespace VelbeTec.Platform.Application.Functions;

public sealed record CreateAlertRequest(string Condition, string Channel, bool Enabled = true);

public sealed record UpdateAlertRequest(string Condition, string Channel, bool? Enabled);
