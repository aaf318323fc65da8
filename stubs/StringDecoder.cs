// Stand-in for the program's hidden-string table. The real table is not part of this source;
// DecodeString returns a placeholder (the id as text), which is not the hidden text, so that
// every caller gets a non-null string and runs on.
public static class StringDecoder
{
    public static string DecodeString(int id)
    {
        return id.ToString();
    }
}
