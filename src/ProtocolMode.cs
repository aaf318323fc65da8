/// <summary>
/// Query form a portal answers to: Extended repeats the device parameters in every query, Basic
/// sends the shortest profile query.
/// </summary>
public enum ProtocolMode
{
    Standard,
    Extended,
    Basic
}
