/*
 * Checks EdsDeviceDecoder.DecodeTpdo on hand-built devices. Bits are read least significant first
 * across byte edges, then scaled and given a unit. Objects that reach past the declared frame
 * length are left out, and unknown PDO numbers give an empty string.
 */
using BlazorApp.Models.Canopen.Eds;

namespace BlazorApp.Tests;

public class EdsDeviceDecoderTests
{
    /// <summary>
    /// The decoder gets node 1 with only TPDO1, mapped at 0x1A00, holding the given objects.
    /// </summary>
    private static EdsDeviceDecoder DecoderFor(params EdsObject[] objects) =>
        new(new EdsDevice { NodeId = 1, Tpdos = { [1] = new EdsTpdo { PdoIndex = 0x1A00, Objects = [.. objects] } } });

    [Fact]
    public void GathersBitsAcrossAByteBoundaryAndScalesThem()
    {
        // Low is the low nibble of 0x34, which is 4. For Speed, 186 × 0.5 = 93, and the unit
        // follows after a space.
        var decoder = DecoderFor(
            new EdsObject { Name = "Low", BitOffset = 0, BitLength = 4 },
            new EdsObject { Name = "Speed", BitOffset = 12, BitLength = 8, Factor = 0.5, Unit = "rpm" });

        // high nibble of byte 1 (0xA) then low nibble of byte 2 (0xB) gives 0xBA = 186
        Assert.Equal("Low: 4, Speed: 93 rpm", decoder.DecodeTpdo(1, [0x34, 0xA0, 0xFB], 3));
    }

    [Fact]
    public void SkipsAnObjectReachingPastTheFrame()
    {
        // Word is bytes 02 01 read little-endian: 0x0102 = 258. Far needs bits 16 to 31, but
        // length 3 covers only 24 bits, so Far is dropped entirely rather than cut short.
        var decoder = DecoderFor(
            new EdsObject { Name = "Word", BitOffset = 0, BitLength = 16 },
            new EdsObject { Name = "Far", BitOffset = 16, BitLength = 16 });

        // the data holds four bytes, but the frame declares only three
        Assert.Equal("Word: 258", decoder.DecodeTpdo(1, [0x02, 0x01, 0x05, 0x00], 3));
    }

    [Fact]
    public void UnknownPdoNumberGivesAnEmptyString()
    {
        // Only TPDO1 is described, so PDO 2 yields nothing.
        var decoder = DecoderFor(new EdsObject { Name = "Word", BitLength = 16 });

        Assert.Equal("", decoder.DecodeTpdo(2, [0x02, 0x01], 2));
    }
}
