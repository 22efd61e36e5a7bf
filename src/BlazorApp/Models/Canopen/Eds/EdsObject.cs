/*
 * Describes one mapped value in a TPDO: where its bits lie in the payload, and the scale factor
 * and unit used to display it.
 */
namespace BlazorApp.Models.Canopen.Eds;

public class EdsObject
{
    public ushort Index { get; set; }
    public byte SubIndex { get; set; }

    public string Name { get; set; } = string.Empty;

    public double Factor { get; set; } = 1.0;
    public string Unit { get; set; } = string.Empty;

    public int BitOffset { get; set; }  // within PDO
    public int BitLength { get; set; }  // 1, 2, 8, 16, 32
}
