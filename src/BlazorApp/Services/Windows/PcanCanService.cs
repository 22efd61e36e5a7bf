/*
 * Reads CAN frames on Windows through the PCAN-Basic library on the first USB channel at 250
 * kbit/s. InitAsync opens the channel. ReadAsync drains the receive queue until it reports empty.
 * StartStream repeats that every 10 ms in a background task and raises OnMessageReceived for each
 * frame. StopStream uninitializes the channel.
 */
using BlazorApp.Models;
using BlazorApp.Services.Interfaces;
using Peak.Can.Basic;

namespace BlazorApp.Services.Windows;

public class PcanCanService : ICanService, IDisposable
{
    public event Action<CanMessage>? OnMessageReceived;

    private readonly TPCANHandle channel = PCANBasic.PCAN_USBBUS1;

    public Task InitAsync()
    {
        var res = PCANBasic.Initialize(channel, TPCANBaudrate.PCAN_BAUD_250K);
        if (res != TPCANStatus.PCAN_ERROR_OK)
            throw new InvalidOperationException($"Failed to initialize CAN channel: {res}");
        return Task.CompletedTask;
    }

    public Task<List<CanMessage>> ReadAsync()
    {
        List<CanMessage> list = new();

        TPCANMsg msg;
        TPCANTimestamp ts;
        TPCANStatus result;

        // Read returns OK once per queued frame and QRCVEMPTY when the queue is drained; any other
        // status ends the loop as an error.
        while ((result = PCANBasic.Read(channel, out msg, out ts)) == TPCANStatus.PCAN_ERROR_OK)
        {
            var payload = new byte[msg.LEN];
            Array.Copy(msg.DATA, payload, msg.LEN);

            list.Add(new CanMessage
            {
                Id = msg.ID,
                Length = msg.LEN,
                Data = payload
            });
        }
        // An error status throws, and the frames already read in this call are discarded with the
        // list.
        if (result != TPCANStatus.PCAN_ERROR_QRCVEMPTY)
        {
            throw new InvalidOperationException($"Failed to read CAN message: {result}");
        }

        return Task.FromResult(list);
    }

    // Start manual streaming (called when the user presses “Start”)
    public void StartStream()
    {
        // The loop has no exit condition; it ends only when ReadAsync throws on a status other
        // than an empty queue, and the exception stays inside the discarded task.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var frames = await ReadAsync();
                foreach (var f in frames) OnMessageReceived?.Invoke(f);
                await Task.Delay(10);
            }
        });
    }

    // Stop manual streaming
    public void StopStream()
    {
        PCANBasic.Uninitialize(channel);
    }

    public void Dispose() => StopStream();
}
