/*
 * Reads CAN frames on Linux from a raw SocketCAN socket bound to a named interface. InitAsync must
 * run first, because it creates and binds the socket that ReadAsync, StartStream and StopStream
 * all use. ReadAsync drains only frames already queued, without waiting. StartStream polls in a
 * background task and raises OnMessageReceived for each frame. StopStream closes the socket.
 */
using BlazorApp.Models;
using BlazorApp.Services.Interfaces;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace BlazorApp.Services.Linux;

public class SocketCanService : ICanService, IDisposable
{
    private const int CAN_RAW = 1;
    private const int CAN_FRAME_SIZE = 16;     // sizeof(struct can_frame)

    private Socket sock;
    private string ifName;

    public event Action<CanMessage>? OnMessageReceived;

    public SocketCanService(string ifName, ConcurrentQueue<uint> ids)
    {
        this.ifName = ifName;
    }

    // Initialize SocketCAN socket
    public Task InitAsync()
    {
        sock = new Socket(AddressFamily.ControllerAreaNetwork, SocketType.Raw, ProtocolType.Raw);

        // if_nametoindex returns 0 for an unknown name, which becomes an exception before Bind is
        // attempted.
        int ifIndex = (int)if_nametoindex(ifName);
        if (ifIndex == 0)
            throw new InvalidOperationException($"CAN interface not found: {ifName}");

        sock.Bind(new CanEndPoint(ifIndex));
        return Task.CompletedTask;
    }

    // Single-shot “read” (used by Blazor controls, not loops)
    public Task<List<CanMessage>> ReadAsync()
    {
        var list = new List<CanMessage>();
        Span<byte> buf = stackalloc byte[CAN_FRAME_SIZE];

        while (sock.Available > 0)
        {
            int n = sock.Receive(buf);
            // Frame layout: a 4-byte id, then the length byte at offset 4, with the payload
            // starting at offset 8.
            if (n >= 8)
            {
                // The id is read in host byte order and keeps any flag bits SocketCAN sets in its
                // high bits; CanopenDecoder looks only at the low 11.
                uint canId = BitConverter.ToUInt32(buf.Slice(0, 4));
                // Capping the length at 8, the classic CAN maximum, keeps the copy inside the
                // 16-byte frame buffer.
                byte length = Math.Min(buf[4], (byte)8);

                var payload = new byte[length];
                for (int i = 0; i < length; i++)
                    payload[i] = buf[8 + i];

                list.Add(new CanMessage
                {
                    Id = canId,
                    Length = length,
                    Data = payload
                });
            }
        }
        return Task.FromResult(list);
    }

    // Start manual streaming (called when the user presses “Start”)
    public void StartStream()
    {
        _ = Task.Run(async () =>            // fire-and-forget
        {
            // Each loop receives into a buffer of its own, so a second Start cannot overwrite it.
            var buffer = new byte[CAN_FRAME_SIZE];
            // The loop has no exit condition; it ends only when a socket call throws, such as
            // after StopStream closes the socket, and the exception stays inside the discarded
            // task.
            while (true)
            {
                // Checking Available and waiting 1 ms keeps Receive from blocking the loop when no
                // frame is queued.
                if (sock.Available <= 0)
                {
                    await Task.Delay(1);    // idle back-off
                    continue;
                }

                int n = sock.Receive(buffer);

                // Reads shorter than a full frame are skipped.
                if (n < CAN_FRAME_SIZE) continue;

                byte length = Math.Min(buffer[4], (byte)8);
                var msg = new CanMessage
                {
                    Id = BitConverter.ToUInt32(buffer, 0),
                    Length = length,
                    Data = new byte[length]
                };
                // Data is a fresh array each frame, so the receive buffer can be reused
                // next iteration.
                for (int i = 0; i < length; i++) msg.Data[i] = buffer[8 + i];

                // Handlers run on the background thread, not the caller's.
                OnMessageReceived?.Invoke(msg);
            }
        });
    }


    // Stop manual streaming
    public void StopStream()
    {
        // After Close the socket is unusable, so InitAsync must run again before any further read.
        sock?.Close();
    }

    public void Dispose() => StopStream();

    [DllImport("libc", SetLastError = true)]
    private static extern uint if_nametoindex(string ifname);
}

/// <summary>
/// Builds the sockaddr_can that Bind needs, carrying only the interface index at offset 4;
/// SocketAddress fills the family field and the other bytes stay zero.
/// </summary>
internal sealed class CanEndPoint : EndPoint
{
    // struct sockaddr_can: family (2), padding (2), interface index (4), addressing (8)
    private const int SOCKADDR_CAN_SIZE = 16;
    private const int IFINDEX_OFFSET = 4;

    private readonly int ifIndex;

    public CanEndPoint(int ifIndex)
    {
        this.ifIndex = ifIndex;
    }

    public override SocketAddress Serialize()
    {
        var address = new SocketAddress(AddressFamily.ControllerAreaNetwork, SOCKADDR_CAN_SIZE);
        // BitConverter writes the index in host byte order, the order the kernel reads it in.
        byte[] index = BitConverter.GetBytes(ifIndex);
        for (int i = 0; i < index.Length; i++)
            address[IFINDEX_OFFSET + i] = index[i];
        return address;
    }

    /// <summary>
    /// Reverses Serialize by reading the four index bytes back from offset 4.
    /// </summary>
    public override EndPoint Create(SocketAddress socketAddress)
    {
        var index = new byte[4];
        for (int i = 0; i < index.Length; i++)
            index[i] = socketAddress[IFINDEX_OFFSET + i];
        return new CanEndPoint(BitConverter.ToInt32(index, 0));
    }
}
