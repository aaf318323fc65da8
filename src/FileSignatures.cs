/// <summary>
/// Returns true when the leading bytes match one of six fixed patterns chosen by the first byte.
/// For 0x42 the third byte is ignored, and any unlisted first byte gives false.
/// </summary>
public static class FileSignatures
{
    public static bool IsKnownSignature(byte first, byte second, byte third)
    {
        switch (first)
        {
            case 0x42: return second == 0x4D;
            case 0x89: return second == 0x50 && third == 0x4E;
            case 0xFF: return second == 0xD8 && third == 0xFF;
            case 0x47: return second == 0x49 && third == 0x46;
            case 0x49: return second == 0x49 && third == 0x2A;
            case 0x4D: return second == 0x4D && third == 0x00;
            default: return false;
        }
    }
}
