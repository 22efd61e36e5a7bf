/*
 * Puts frames on can0 by running the cansend script, then checks what the Can page shows and what
 * SocketCanService reads or streams. The page tests click start, wait for "Streaming", send
 * frames, and inspect the table rows, the filters and the clear button. The service tests cover
 * batch reads, two concurrent streams on one service, and an unknown interface name.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using BlazorApp.Models;
using BlazorApp.Components.Pages;
using BlazorApp.Services.Interfaces;
using BlazorApp.Services.Linux;
using Bunit;
using Microsoft.Extensions.DependencyInjection;

namespace BlazorApp.Tests;

// These tests bind can0 on the SocketCAN stand-in (run them under stubs/socketcan/run) and see
// each other's frames, so they share one collection and never run at once.
[CollectionDefinition("can0", DisableParallelization = true)]
public class Can0Collection;

internal static class Can0
{
    /// <summary>
    /// Frames use the id#hexdata form, so "08C#0102" is id 0x08C with bytes 01 02. The method
    /// blocks until the script exits and fails the test on a nonzero exit code.
    /// </summary>
    public static void Send(params string[] frames)
    {
        var root = AppContext.BaseDirectory;
        // The method walks up from the test output folder to the first ancestor that holds a stubs
        // directory.
        while (!Directory.Exists(Path.Combine(root, "stubs")))
            root = Path.GetDirectoryName(root)!;
        using var cansend = Process.Start(Path.Combine(root, "stubs", "socketcan", "cansend"), ["can0", .. frames]);
        cansend.WaitForExit();
        Assert.Equal(0, cansend.ExitCode);
    }
}

[Collection("can0")]
public class CanPageTests : BunitContext
{
    private IRenderedComponent<Can> StartedPage()
    {
        // Each test registers its own SocketCanService on can0 before rendering, because the page
        // resolves ICanService from these services.
        Services.AddSingleton<ICanService>(new SocketCanService("can0", new()));
        var cut = Render<Can>();
        cut.Find("button.btn-success").Click();
        // The method returns only once the page shows Streaming, so the caller sends its frames
        // after the page is listening.
        cut.WaitForAssertion(() => Assert.Equal("Streaming", cut.Find("p strong").TextContent));
        return cut;
    }

    [Fact]
    public void ShowsFramesFromTheBusBetweenStartAndStop()
    {
        var cut = StartedPage();

        Can0.Send("08C#0102", "70D#33", "18C#01");

        // Frames arrive asynchronously, so the test waits for the rows. The rows follow the order
        // the frames were sent.
        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll("tbody tr").Count));
        var cells = cut.FindAll("tbody tr")[0].QuerySelectorAll("td");
        // 0x08C splits into function 0x080 and node 0x0C = 12.
        Assert.Contains("SYNC/Emergency (node 12)", cells[1].TextContent);
        Assert.Contains("0x08C", cells[1].TextContent);
        Assert.Equal("2", cells[3].TextContent);
        // The data cell holds one input per byte, shown as two hex digits.
        Assert.Equal(["01", "02"], cells[4].QuerySelectorAll("input").Select(i => i.GetAttribute("value")));
        // 0x70D is function 0x700, the heartbeat, of node 13; 0x18C is 0x180, TPDO1, of node 12.
        Assert.Contains("Function: Heartbeat", cut.FindAll("tbody tr")[1].TextContent);
        Assert.Contains("Function: TPDO", cut.FindAll("tbody tr")[2].TextContent);
        Assert.Contains("Priority: TPDO1", cut.FindAll("tbody tr")[2].TextContent);

        cut.Find("button.btn-danger").Click();
        Assert.Equal("Stopped", cut.Find("p strong").TextContent);
    }

    [Fact]
    public void FiltersByNodeIdAndValueAndClears()
    {
        var cut = StartedPage();
        Can0.Send("08C#0102", "70D#33");
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tbody tr").Count));

        // Node filter 12 keeps 0x08C and drops 0x70D, which is node 13.
        cut.Find("input[placeholder='e.g. 70']").Change("12");
        Assert.Contains("0x08C", Assert.Single(cut.FindAll("tbody tr")).TextContent);

        cut.Find("input[placeholder='e.g. 70']").Change("");
        // The value filter matches 0x70D's single data byte 0x33.
        cut.Find("input[placeholder='e.g. 4']").Change("33");
        Assert.Contains("0x70D", Assert.Single(cut.FindAll("tbody tr")).TextContent);

        cut.Find("input[placeholder='e.g. 4']").Change("");
        cut.Find("button.btn-warning").Click();
        // After the yellow button clears the frames, the table shows one placeholder row with the
        // waiting text.
        Assert.Contains("waiting", Assert.Single(cut.FindAll("tbody tr")).TextContent);
    }
}

[Collection("can0")]
public class SocketCanServiceTests
{
    [Fact]
    public async Task ReadReturnsTheQueuedFrames()
    {
        // InitAsync comes before the send so the socket is bound when the frames go out.
        using var service = new SocketCanService("can0", new());
        await service.InitAsync();

        Can0.Send("181#0A0B0C", "701#05");

        var frames = await service.ReadAsync();
        // ReadAsync returns the queued frames in the order they were sent, each with its declared
        // length.
        Assert.Equal([0x181u, 0x701u], frames.Select(f => f.Id));
        Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C }, frames[0].Data);
        Assert.Equal(1, frames[1].Length);
    }

    [Fact]
    public async Task TwoStreamsOnOneServiceParseEachFrameOnce()
    {
        using var service = new SocketCanService("can0", new());
        var frames = new ConcurrentQueue<CanMessage>();
        // The handler is attached before streaming starts, so no frame goes unseen.
        service.OnMessageReceived += frames.Enqueue;
        await service.InitAsync();
        // A second StartStream on the same service runs alongside the first; the assertions check
        // that no frame is reported twice or mixed with another.
        service.StartStream();
        service.StartStream();

        // A socket queues ten frames, so they go in batches of ten; each frame's last data byte
        // is the low byte of its id, after i % 8 zero bytes.
        for (int batch = 0; batch < 100; batch++)
            Can0.Send([.. Enumerable.Range(batch * 10 + 1, 10).Select(i => $"{i:X3}#{new string('0', i % 8 * 2)}{i % 256:X2}")]);
        // The test waits a fixed time and then asserts only that some frames arrived, not all
        // thousand.
        await Task.Delay(500);

        Assert.NotEmpty(frames);
        Assert.Equal(frames.Count, frames.DistinctBy(f => f.Id).Count());
        // For example, i = 11 is sent as 00B#000000000B, and (byte)0x00B = 0x0B matches the last
        // byte. A frame whose bytes came from another frame would fail here.
        Assert.All(frames, f => Assert.Equal((byte)f.Id, f.Data[^1]));
    }

    [Fact]
    public async Task InitOnAnUnknownInterfaceThrows()
    {
        using var service = new SocketCanService("nocan9", new());

        // The interface nocan9 does not exist, and binding it must fail with
        // InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(service.InitAsync);
    }
}
