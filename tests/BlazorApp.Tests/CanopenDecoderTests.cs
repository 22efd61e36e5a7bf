/*
 * Checks CanopenDecoder's naming of ids by function code and its TPDO decoding through decoders
 * added to CanopenDeviceRegistry. Frames with no matching device, RPDOs, and TPDOs the device does
 * not describe fall back to "NO_DECODER:" and hex of the declared length. A length of zero gives
 * an empty string.
 */
using BlazorApp.Models;
using BlazorApp.Models.Canopen;
using BlazorApp.Models.Canopen.Eds;

namespace BlazorApp.Tests;

public class CanopenDecoderTests
{
    // The registry is static: each test uses a node id of its own.
    private static void RegisterFourTpdos(int nodeId)
    {
        // Each of TPDO1 to TPDO4 gets one 8-bit object named P1 to P4, so the output shows which
        // PDO was chosen.
        var device = new EdsDevice { NodeId = nodeId };
        for (int pdo = 1; pdo <= 4; pdo++)
            device.Tpdos[pdo] = new EdsTpdo { Objects = { new EdsObject { Name = $"P{pdo}", BitLength = 8 } } };
        CanopenDeviceRegistry.Register(new EdsDeviceDecoder(device));
    }

    [Fact]
    public void FunctionCodesThreeFiveSevenNineGoToTpdoOneToFour()
    {
        // Node 21 is 0x15, so 0x195 = 0x180 + 0x15. The bases 0x180, 0x280, 0x380 and 0x480
        // shifted right by 7 give function codes 3, 5, 7 and 9.
        RegisterFourTpdos(21);

        Assert.Equal("P1: 7", CanopenDecoder.GetValue(0x195, [7], 1));
        Assert.Equal("P2: 7", CanopenDecoder.GetValue(0x295, [7], 1));
        Assert.Equal("P3: 7", CanopenDecoder.GetValue(0x395, [7], 1));
        Assert.Equal("P4: 7", CanopenDecoder.GetValue(0x495, [7], 1));
    }

    [Fact]
    public void MeaningFollowsTheCanopenFunctionCodes()
    {
        // PDO names carry no node, while the heartbeat name does: 0x705 is node 5.
        Assert.Equal("TPDO1", CanopenDecoder.GetMeaning(0x185));
        Assert.Equal("RPDO1", CanopenDecoder.GetMeaning(0x205));
        Assert.Equal("TPDO4", CanopenDecoder.GetMeaning(0x485));
        Assert.Equal("Heartbeat (node 5)", CanopenDecoder.GetMeaning(0x705));
    }

    [Fact]
    public void OtherFramesAndUndecodedTpdosFallBackToTheHexOfTheirLength()
    {
        // 0x198 is node 24, which has no decoder; only the 2 declared bytes are printed. 0x216 is
        // RPDO1 of node 22, and 0x197 is TPDO1 of node 23.
        RegisterFourTpdos(22);
        // Node 23 is registered with a device that describes no TPDOs.
        CanopenDeviceRegistry.Register(new EdsDeviceDecoder(new EdsDevice { NodeId = 23 }));

        // no decoder for node 24
        Assert.Equal("NO_DECODER: 01 FF", CanopenDecoder.GetValue(0x198, [0x01, 0xFF, 0x33], 2));
        // an RPDO is never decoded
        Assert.Equal("NO_DECODER: 07", CanopenDecoder.GetValue(0x216, [7], 1));
        // the device describes no TPDO1
        Assert.Equal("NO_DECODER: 07", CanopenDecoder.GetValue(0x197, [7], 1));
    }

    [Fact]
    public void LengthZeroGivesAnEmptyString()
    {
        RegisterFourTpdos(25);

        // 0x199 is TPDO1 of node 25, which is described, yet length 0 outweighs the byte in the
        // data.
        Assert.Equal("", CanopenDecoder.GetValue(0x199, [7], 0));
    }
}
