/*
 * Contract for a source of slug suffixes, one per Next call.
 */
namespace VelbeTec.Platform.Application.Abstractions;

public interface ISlugSuffixGenerator
{
    public string Next();
}
