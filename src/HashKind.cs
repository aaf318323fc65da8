/// <summary>
/// The digests HashHelper computes.
/// </summary>
public enum HashKind
{
    MD5,
    SHA1,
    SHA256
}
