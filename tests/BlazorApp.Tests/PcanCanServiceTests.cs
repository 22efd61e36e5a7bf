/*
 * Expects PcanCanService to read nothing from an open channel, and ReadAsync to throw
 * InvalidOperationException after StopStream.
 */
using BlazorApp.Services.Windows;

namespace BlazorApp.Tests;

public class PcanCanServiceTests
{
    [Fact]
    public async Task ReadsNothingOnAnOpenChannelAndFailsOnceStopped()
    {
        var service = new PcanCanService();
        await service.InitAsync();

        Assert.Empty(await service.ReadAsync());

        service.StopStream();
        await Assert.ThrowsAsync<InvalidOperationException>(service.ReadAsync);
    }
}
