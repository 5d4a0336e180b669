using VelbeTec.Platform.Cli;

// Top-level return: the int RunAsync yields becomes the process exit code.
return await CliApp.RunAsync(args);
