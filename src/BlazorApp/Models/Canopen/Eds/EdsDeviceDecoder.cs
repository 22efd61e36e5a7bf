/*
 * Turns TPDO payloads into readable text from a device description. EdsDevice maps each TPDO
 * number to its EdsObject entries, and EdsDeviceDecoder pulls each entry's bits out of the
 * payload, scales them and joins them as name, value and unit.
 */
using System.Globalization;

namespace BlazorApp.Models.Canopen.Eds;

public class EdsDevice
{
    public int NodeId { get; set; }
    public string DeviceName { get; set; } = string.Empty;

    public Dictionary<int, EdsTpdo> Tpdos { get; set; } = new();
}
public class EdsTpdo
{
    public int PdoIndex { get; set; }

    public List<EdsObject> Objects { get; set; } = new();
}
public class EdsDeviceDecoder : ICanopenDeviceDecoder
{
    private readonly EdsDevice device;

    public EdsDeviceDecoder(EdsDevice device)
    {
        this.device = device;
        NodeId = device.NodeId;
    }

    public int NodeId { get; }

    public string DecodeTpdo(int pdoIndex, byte[] data, byte length)
    {
        if (data == null || !device.Tpdos.TryGetValue(pdoIndex, out var tpdo))
            return string.Empty;

        // Only bytes both declared by length and present in data are read; for example, length 8
        // with a 6-byte array gives 48 usable bits.
        int availableBits = Math.Min(length, data.Length) * 8;
        var parts = new List<string>();

        foreach (var obj in tpdo.Objects)
        {
            // An entry wider than 64 bits or running past availableBits is skipped silently, so
            // the other entries still appear.
            if (obj.BitLength <= 0 || obj.BitLength > 64 || obj.BitOffset < 0
                || obj.BitOffset + obj.BitLength > availableBits)
                continue;

            ulong raw = 0;
            // Bits are taken lowest first within each byte, in rising byte order, so multi-byte
            // values read little-endian; for example, offset 8, length 16 over bytes 0x34 0x12
            // gives 0x1234.
            for (int bit = 0; bit < obj.BitLength; bit++)
            {
                int pos = obj.BitOffset + bit;
                if (((data[pos / 8] >> (pos % 8)) & 1) != 0)
                    raw |= 1UL << bit;
            }

            double value = raw * obj.Factor;
            // TrimEnd drops the trailing space left when Unit is empty.
            parts.Add($"{obj.Name}: {value.ToString(CultureInfo.InvariantCulture)} {obj.Unit}".TrimEnd());
        }

        return string.Join(", ", parts);
    }
}
