/*
 * Measures time since the last Beat on a millisecond clock, by default Environment.TickCount64,
 * using Interlocked so threads read and write the 64-bit timestamp atomically.
 */
namespace VelbeTec.Platform.Application.Health;

public sealed class TransportHeartbeat
{
    private readonly Func<long> _nowMs;
    private long _lastBeatMs;

    public TransportHeartbeat() : this(() => Environment.TickCount64)
    {
    }

    public TransportHeartbeat(Func<long> nowMs)
    {
        _nowMs = nowMs;
        // Seeding with the current time makes Age start near zero rather than at the clock's full
        // reading.
        _lastBeatMs = nowMs();
    }

    public void Beat() => Interlocked.Exchange(ref _lastBeatMs, _nowMs());

    public TimeSpan Age => TimeSpan.FromMilliseconds(_nowMs() - Interlocked.Read(ref _lastBeatMs));
}
