/*
 * Keeps one decoder per CANopen node id in a process-wide concurrent map; registering a second
 * decoder for the same node replaces the first.
 */
using System.Collections.Concurrent;

namespace BlazorApp.Models.Canopen;

public static class CanopenDeviceRegistry
{
    private static readonly ConcurrentDictionary<int, ICanopenDeviceDecoder> decoders = new();

    public static void Register(ICanopenDeviceDecoder decoder)
    {
        decoders[decoder.NodeId] = decoder;
    }
    public static ICanopenDeviceDecoder? GetDecoder(int nodeId)
    {
        return decoders.TryGetValue(nodeId, out var decoder) ? decoder : null;
    }
}
