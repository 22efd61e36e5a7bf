/*
 * Per-node decoder that the registry stores and CanopenDecoder consults for TPDO frames.
 */
namespace BlazorApp.Models.Canopen;

public interface ICanopenDeviceDecoder
{
    int NodeId { get; }
    string DecodeTpdo(int pdoIndex, byte[] data, byte length);
}
