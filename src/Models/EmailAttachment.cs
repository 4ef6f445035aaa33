namespace DormeTix.Email.Models;

/// <summary>
/// Pairs a readable content stream with the file name shown on the attachment.
/// </summary>
public class EmailAttachment(Stream stream, string fileName)
{
    /// <summary>
    /// The content stream
    /// </summary>
    public Stream Stream { get; set; } = stream;

    /// <summary>
    /// The content filename
    /// </summary>
    public string FileName { get; set; } = fileName;
}
