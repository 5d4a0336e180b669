/*
 * Event trigger retry settings: three attempts, exponential backoff by default.
 */
namespace VelbeTec.Platform.Domain.Functions;

public class RetryPolicy
{
    public int MaxAttempts { get; set; } = 3;
    public string Backoff { get; set; } = "exponential";   // exponential | linear | fixed
}
