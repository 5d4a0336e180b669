/*
 * Publishes a named DNS challenge value, then removes it using the name alone.
 */
namespace VelbeTec.Platform.Application.Provisioning;

public interface IDnsChallengePublisher
{
    Task PublishAsync(string name, string value, CancellationToken ct);
    Task RemoveAsync(string name, CancellationToken ct);
}
