namespace DormeTix.Email.Models;

/// <summary>
/// Everything needed to build one email. All lists start empty rather than null, so the service can
/// enumerate them without null checks.
/// </summary>
public class EmailMessage
{
    /// <summary>
    /// Email address recipients
    /// </summary>
    public List<EmailAddress> ToAddresses { get; set; } = [];

    /// <summary>
    /// Email address of the sender
    /// </summary>
    public List<EmailAddress> FromAddresses { get; set; } = [];

    /// <summary>
    /// Email address to BCC
    /// </summary>
    public List<EmailAddress> BccAddresses { get; set; } = [];

    /// <summary>
    /// Email subject
    /// </summary>
    public string Subject { get; set; } = string.Empty;

    /// <summary>
    /// Email body
    /// </summary>
    public string Content { get; set; } = string.Empty;

    /// <summary>
    /// Tokens the email can replace in the body
    /// </summary>
    public List<EmailToken> Tokens { get; set; } = [];

    /// <summary>
    /// Attachments to add to the email
    /// </summary>
    public List<EmailAttachment> Attachments { get; set; } = [];
}
