using SoldaZa.IpcClient;
using SoldaZa.Service;

namespace SoldaZa.Tests;

/// <summary>
/// The service stand-in started in-process on a pipe of its own, with the project's pipe client
/// connected to it; disposing closes the client and stops the stand-in.
/// </summary>
public sealed class StandInConnection : IAsyncDisposable
{
    private readonly CancellationTokenSource _stop = new();
    private readonly Task _service;

    private StandInConnection(string pipeName)
    {
        _service = ServiceStandIn.RunAsync(pipeName, _stop.Token);
        Client = new SoldaZaPipeClient(pipeName);
    }

    public SoldaZaPipeClient Client { get; }

    public static async Task<StandInConnection> StartAsync()
    {
        var connection = new StandInConnection("SoldaZa.Tests." + Guid.NewGuid().ToString("N"));
        await connection.Client.ConnectAsync(TimeSpan.FromSeconds(10), CancellationToken.None);
        return connection;
    }

    public async ValueTask DisposeAsync()
    {
        await Client.DisposeAsync();
        _stop.Cancel();
        await _service;
    }
}
