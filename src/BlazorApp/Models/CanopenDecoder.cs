/*
 * Interprets an 11-bit CANopen identifier. The low 7 bits are the node id and the next 4 bits are
 * the function code. GetMeaning names the frame type, and GetValue asks the node's registered
 * decoder to decode TPDO payloads, falling back to a hex dump.
 */
using BlazorApp.Models.Canopen;

namespace BlazorApp.Models;

public class CanopenDecoder
{
    public static string GetMeaning(uint id)
    {
        // Example: id 0x181 gives node 1 and function code 3, which is TPDO1.
        byte node = (byte)(id & 0x7F);
        int funcCode = (int)((id >> 7) & 0x0F);

        return funcCode switch
        {
            0x0 => $"NMT / Network (node {node})",
            0x1 => $"SYNC/Emergency (node {node})",
            0x2 => $"Timer Sync (node {node})",
            0x3 => $"TPDO1",
            0x4 => $"RPDO1",
            0x5 => $"TPDO2",
            0x6 => $"RPDO2",
            0x7 => $"TPDO3",
            0x8 => $"RPDO3",
            0x9 => $"TPDO4",
            0xA => $"RPDO4",
            0xE => $"Heartbeat (node {node})",
            _ => $"Unknown (node {node})"
        };
    }

    public static string GetValue(uint id, byte[] data, byte length)
    {
        int node = (int)(id & 0x7F);
        int funcCode = (int)((id >> 7) & 0x0F);

        // A zero-length frame returns empty text before data is touched, so a null Data is
        // harmless here.
        if (length == 0) return "";

        var decoder = CanopenDeviceRegistry.GetDecoder(node);
        // TPDO1..TPDO4 are sent with function codes 0x3, 0x5, 0x7 and 0x9
        if (decoder != null && (funcCode is 0x3 or 0x5 or 0x7 or 0x9))
        {
            // Maps function code to TPDO number: 0x3 gives 1, 0x5 gives 2, 0x7 gives 3 and 0x9
            // gives 4, which is the key looked up in EdsDevice.Tpdos.
            var decoded = decoder.DecodeTpdo((funcCode - 1) / 2, data, length);
            if (!string.IsNullOrEmpty(decoded))
                return decoded;
        }

        // Reached when the node has no decoder, the frame is not a TPDO, or the decoder returned
        // empty text.
        return ToHex(data, length);
    }

    private static string ToHex(byte[] data, int length)
    {
        return $"NO_DECODER: {string.Join(" ", data.Take(length).Select(b => b.ToString("X2")))}";
    }
}
