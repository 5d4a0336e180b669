namespace VelbeTec.Platform.Cli.Configuration;

public sealed partial class CliConfig
{
    /// <summary>
    /// Moves the written temp file over the config in one step. Another process reading or saving the config at the
    /// same moment can hold the file briefly, so a sharing failure is retried up to <see cref="ReplaceAttempts"/>
    /// times before it is rethrown.
    /// </summary>
    private static void ReplaceWithRetry(string tmp, string path)
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                File.Move(tmp, path, overwrite: true);
                return;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException && attempt < ReplaceAttempts)
            {
                Thread.Sleep(20 * attempt);
            }
        }
    }
}
