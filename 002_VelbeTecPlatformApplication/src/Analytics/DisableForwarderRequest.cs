/*
 * Request record holding only a note string for disabling a forwarder.
 */
namespace VelbeTec.Platform.Application.Analytics;

public sealed record DisableForwarderRequest(string Note);
