// Stand-in for the VelbeTec platform API. The real API is a server that commands other machines
// (builds, Cloud Run, machine pools, a registry), so it is not rebuilt here: this plain in-memory
// host answers every endpoint the velbetec CLI calls, from state made by what it was sent, so the
// CLI's jobs can run on loopback. Start: dotnet run --project stubs/PlatformApi -- --urls http://127.0.0.1:<port>
VelbeTec.Platform.Stubs.PlatformApi.PlatformApiStandIn.Build(args).Run();
