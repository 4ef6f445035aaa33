namespace DormeTix.Email.Models;

/// <summary>
/// A display name and address pair, turned into a MailboxAddress when the message is built.
/// </summary>
public class EmailAddress
{
    /// <summary>
    /// Name of the person to send the email to
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Email address to send the email to
    /// </summary>
    public string Address { get; set; } = string.Empty;
}
