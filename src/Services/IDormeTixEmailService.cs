using DormeTix.Email.Models;

namespace DormeTix.Email.Services;

/// <summary>
/// Both methods return false instead of throwing when sending fails.
/// </summary>
public interface IDormeTixEmailService
{
    /// <summary>
    /// Send an email in HTML format
    /// </summary>
    /// <param name="message">Email message body</param>
    /// <returns></returns>
    bool SendHtmlText(EmailMessage message);

    /// <summary>
    /// Send an email in plain text format
    /// </summary>
    /// <param name="message">Email message body</param>
    /// <returns></returns>
    bool SendPlainText(EmailMessage message);
}
