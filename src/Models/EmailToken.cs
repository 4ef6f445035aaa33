namespace DormeTix.Email.Models;

/// <summary>
/// A placeholder key and its replacement value. The key excludes the ${ } delimiters, because
/// matching uses only the text inside the braces.
/// </summary>
public readonly struct EmailToken(string key, object value) : IEquatable<EmailToken>
{
    /// <summary>
    /// Key of the token to replace e.g. ${custom-content}
    /// </summary>
    public string Key { get; } = key;

    /// <summary>
    /// Value to place in the token created if above the key was ${custom-content} then the value would
    /// replace this token
    /// </summary>
    public object Value { get; } = value;

    /// <summary>
    /// Is the value of the object the same as another
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public bool Equals(EmailToken other) =>
        Key.Equals(other.Key) && Value.Equals(other.Value);

    /// <summary>
    /// Is equal
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public override bool Equals(object obj) =>
        obj is EmailToken token && Equals(token);

    /// <summary>
    /// Returns the token as a string
    /// </summary>
    /// <returns></returns>
    public override string ToString() =>
        $"Email Token [ Key={Key}, Value={Value} ]";

    /// <summary>
    /// Get the hash code
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
        // Overflow in the multiplication wraps instead of throwing. For example, keys hashing to 1
        // and 2 with the same value give different results, because 397 and 794 differ before the
        // XOR.
        unchecked
        {
            return Key.GetHashCode() * 397 ^ Value.GetHashCode();
        }
    }
}
