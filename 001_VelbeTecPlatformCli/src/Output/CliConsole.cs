namespace VelbeTec.Platform.Cli.Output;

using System.Text;
using Spectre.Console;

/// <summary>
/// The single place the CLI builds its Spectre console, so every rendered table inherits one width policy.
/// </summary>
public static class CliConsole
{
    /// <summary>The width used when the output cannot report a usable one.</summary>
    public const int FallbackWidth = 80;

    /// <summary>The vertical fallback that <see cref="FallbackWidth"/> parallels.</summary>
    public const int FallbackHeight = 24;

    /// <summary>
    /// Every console built here gets the size floor, so tables never see a width of zero.
    /// </summary>
    public static IAnsiConsole Create(AnsiConsoleSettings settings) => Guard(AnsiConsole.Create(settings));

    /// <summary>
    /// Wraps the console's output so a size reading of zero or less becomes the conventional 80×24, keeping tables
    /// rendering the way they do on a real 80-column terminal when no console size is available.
    /// </summary>
    public static IAnsiConsole Guard(IAnsiConsole console)
    {
        // Keeps a second call on the same console from wrapping the output twice.
        if (console.Profile.Out is not GuardedOutput)
        {
            console.Profile.Out = new GuardedOutput(console.Profile.Out);
        }
        return console;
    }

    /// <summary>An output wrapper that floors the size readings a terminal cannot actually report.</summary>
    public sealed class GuardedOutput : IAnsiConsoleOutput
    {
        public GuardedOutput(IAnsiConsoleOutput inner)
        {
            Inner = inner;
        }

        public IAnsiConsoleOutput Inner { get; }
        public TextWriter Writer => Inner.Writer;
        public bool IsTerminal => Inner.IsTerminal;
        /// <summary>
        /// Redirected or piped output can report 0 or less; width then falls back to 80.
        /// </summary>
        public int Width => Usable(Inner.Width, FallbackWidth);

        public int Height => Usable(Inner.Height, FallbackHeight);

        /// <summary>
        /// Passed straight through, so the encoding setting still reaches the real writer.
        /// </summary>
        public void SetEncoding(Encoding encoding) => Inner.SetEncoding(encoding);

        /// <summary>The reported size, or the fallback when the reported one is zero or less.</summary>
        private static int Usable(int reported, int fallback) => reported <= 0 ? fallback : reported;
    }
}
