/*
 * Holds one received CAN frame and derives its CANopen description and decoded value text through
 * CanopenDecoder on every read.
 */
namespace BlazorApp.Models;

public class CanMessage
{
    public uint Id { get; set; }
    public byte Length { get; set; }
    public byte[]? Data { get; set; }
    public DateTime Timestamp { get; set; } = DateTime.Now;


    public string Meaning
        => CanopenDecoder.GetMeaning(Id);

    public string ValueText
        => CanopenDecoder.GetValue(Id, Data!, Length);
}
