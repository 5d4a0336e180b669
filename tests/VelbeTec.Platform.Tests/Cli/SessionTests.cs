namespace VelbeTec.Platform.Tests.Cli;

/// <summary>C2: login, status, logout against the stand-in.</summary>
[Collection(StandInCollection.Name)]
public class SessionTests(StandIn api)
{
    [Fact]
    public async Task Login_status_logout()
    {
        var dir = await api.LoginAsync();
        var status = await StandIn.JsonAsync(dir, "status");
        Assert.Equal(0, status.Exit);
        Assert.Equal("dev", status.Json!.Value.GetProperty("env").GetString());

        Assert.Equal(0, (await StandIn.JsonAsync(dir, "logout")).Exit);
        Assert.Equal(1, (await StandIn.JsonAsync(dir, "status")).Exit);
    }
}
