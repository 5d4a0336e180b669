/*
 * Dead-letter toggle for a trigger, enabled by default, plus parked count.
 */
namespace VelbeTec.Platform.Domain.Functions;

public class DlqInfo
{
    public bool Enabled { get; set; } = true;
    public int ParkedCount { get; set; }
}
