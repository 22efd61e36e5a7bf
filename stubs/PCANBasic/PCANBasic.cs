// Stand-in for PEAK's PCAN-Basic .NET API and the PCAN-USB adapter behind it, which no registry
// here serves. It holds only what PcanCanService calls. There is no adapter, so an open channel
// never has traffic: Read answers PCAN_ERROR_QRCVEMPTY. A channel that is not open answers
// PCAN_ERROR_INITIALIZE, which is what ends PcanCanService's polling loop after StopStream.
using System.Collections.Concurrent;

namespace Peak.Can.Basic;

public readonly record struct TPCANHandle(ushort Value);

public enum TPCANBaudrate : ushort
{
    PCAN_BAUD_250K = 0x011C,
}

public enum TPCANStatus : uint
{
    PCAN_ERROR_OK = 0x00000,
    PCAN_ERROR_QRCVEMPTY = 0x00020,
    PCAN_ERROR_INITIALIZE = 0x40000,
}

public struct TPCANMsg
{
    public uint ID;
    public byte LEN;
    public byte[] DATA;
}

public struct TPCANTimestamp
{
}

public static class PCANBasic
{
    public static readonly TPCANHandle PCAN_USBBUS1 = new(0x51);

    private static readonly ConcurrentDictionary<TPCANHandle, TPCANBaudrate> open = new();

    public static TPCANStatus Initialize(TPCANHandle channel, TPCANBaudrate baudrate)
    {
        open[channel] = baudrate;
        return TPCANStatus.PCAN_ERROR_OK;
    }

    public static TPCANStatus Read(TPCANHandle channel, out TPCANMsg message, out TPCANTimestamp timestamp)
    {
        message = default;
        timestamp = default;
        return open.ContainsKey(channel) ? TPCANStatus.PCAN_ERROR_QRCVEMPTY : TPCANStatus.PCAN_ERROR_INITIALIZE;
    }

    public static TPCANStatus Uninitialize(TPCANHandle channel)
    {
        return open.TryRemove(channel, out _) ? TPCANStatus.PCAN_ERROR_OK : TPCANStatus.PCAN_ERROR_INITIALIZE;
    }
}
