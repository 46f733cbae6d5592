using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Accounts;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Tests.Accounts;

namespace SoldaZa.Tests.Licensing;

/// <summary>
/// The licence: the pipe gateways against the service stand-in, which refuses every
/// licence and product-access command, so nothing paid unlocks.
/// </summary>
public sealed class LicenceServiceTests
{
    [Fact]
    public async Task The_online_licence_refused_by_the_service_stops_sign_in_before_the_browser()
    {
        await using var service = await StandInConnection.StartAsync();
        var browser = new AccountService();
        await using var session = new AccountSessionCoordinator(new PipeOnlineLicenseGateway(service.Client), new MemoryStore(), browser);
        var account = new AccountViewModel(session);

        await account.LoginCommand.ExecuteAsync(null);

        Assert.Equal(AccountFailure.ServiceUnavailable, session.Failure);
        // Opened never completed, so the refusal stopped sign-in before any browser was launched.
        Assert.False(browser.Opened.Task.IsCompleted);
        Assert.False(session.NativeStatus.Connected);
        Assert.False(account.IsProPlan);
    }

    [Fact]
    public async Task Product_access_refused_by_the_service_stays_free()
    {
        await using var service = await StandInConnection.StartAsync();
        var gateway = new PipeProductAccessGateway(service.Client);
        var access = new AccessTransitionCoordinator();

        var read = await Assert.ThrowsAsync<SoldaZaServiceException>(() => gateway.ReadAsync(CancellationToken.None));
        // Both the read and the update are refused with InvalidEntitlement.
        var update = await Assert.ThrowsAsync<SoldaZaServiceException>(() => gateway.UpdateAsync(0, new byte[] { 1, 2, 3 }, CancellationToken.None));
        // The coordinator changes only when told; the refusals themselves do not touch it.
        access.MarkUnavailable();

        Assert.Equal(ErrorCode.InvalidEntitlement, read.Code);
        Assert.Equal(ErrorCode.InvalidEntitlement, update.Code);
        Assert.Equal(ProductAccessPolicy.Free, access.Current);
    }
}
