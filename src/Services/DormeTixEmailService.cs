/*
 * Builds a MIME message from an EmailMessage and sends it over SMTP with MailKit. SendHtmlText and
 * SendPlainText differ only in whether the token-replaced content becomes the HTML or the text
 * body. SetUpMessage replaces ${key} tokens and then adds attachments and addresses. SendEmail
 * connects using settings bound from configuration in the constructor, authenticates when
 * credentials exist, and sends. A failure is logged and returned as false.
 */
using MailKit.Net.Smtp;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using MimeKit;

using System.Text.RegularExpressions;

using Umbraco.Extensions;

using DormeTix.Email.Configuration;
using DormeTix.Email.Models;

namespace DormeTix.Email.Services;

public class DormeTixEmailService : IDormeTixEmailService
{
    #region Dependencies

    private readonly ILogger<DormeTixEmailService> _logger;

    // Use options to bind configuration data
    private readonly MailOptions _mailOptions = new();

    #endregion

    // Matches tokens e.g ${custom-content}
    private readonly Regex _tokenRegex = new("\\${([^}]+)}", RegexOptions.IgnoreCase);

    public DormeTixEmailService(ILogger<DormeTixEmailService> logger, IConfiguration configuration)
    {
        _logger = logger;
        // Binding fills only the keys present in the section, so missing ones keep the MailOptions
        // defaults, such as localhost on port 25.
        configuration.GetSection(MailOptions.MailSettings).Bind(_mailOptions);
    }

    /// <summary>
    /// Send an email in HTML format
    /// </summary>
    /// <param name="message">Email message body</param>
    /// <returns></returns>
    public bool SendHtmlText(EmailMessage message)
    {
        var email = SetUpMessage(message, true);

        return SendEmail(email);
    }

    /// <summary>
    /// Send an email in plain text format
    /// </summary>
    /// <param name="message">Email message body</param>
    /// <returns></returns>
    public bool SendPlainText(EmailMessage message)
    {
        var email = SetUpMessage(message, false);

        return SendEmail(email);
    }

    /// <summary>
    /// Set up the mime message
    /// </summary>
    /// <returns></returns>
    private MimeMessage SetUpMessage(EmailMessage message, bool isHtml)
    {
        var bodyText = message.Content;

        if (message.Tokens.Any())
        {
            // Each ${key} is replaced by the first token whose Key matches exactly, with a
            // case-sensitive comparison; unmatched keys and null values become empty strings, e.g.
            // "Hi ${name}" with name=Ann gives "Hi Ann", and with no name token gives "Hi ".
            bodyText = ReplaceTokens(message.Tokens, bodyText);
        }

        var builder = new BodyBuilder();

        if (isHtml)
        {
            builder.HtmlBody = bodyText;
        }
        else
        {
            builder.TextBody = bodyText;
        }

        //attachments
        if (message.Attachments.Any())
        {
            foreach (var attachment in message.Attachments)
            {
                // MimeKit infers each attachment's content type from the file name extension.
                builder.Attachments.Add(attachment.FileName, attachment.Stream);
            }
        }

        var email = new MimeMessage()
        {
            Subject = message.Subject,
            Body = builder.ToMessageBody()
        };

        // Each list maps name and address to a mailbox entry, and an empty list adds nothing.
        email.From.AddRange(message.FromAddresses.Select(x => new MailboxAddress(x.Name, x.Address)));
        email.To.AddRange(message.ToAddresses.Select(x => new MailboxAddress(x.Name, x.Address)));
        email.Bcc.AddRange(message.BccAddresses.Select(x => new MailboxAddress(x.Name, x.Address)));

        return email;
    }

    private bool SendEmail(MimeMessage email)
    {
        try
        {
            using var smtpClient = new SmtpClient();

            // Configure SSL/TLS settings
            smtpClient.Connect(_mailOptions.SmtpServer, _mailOptions.SmtpPort, _mailOptions.SmtpUseSsl);

            // Authenticates only when both the username and the password are non-blank, and
            // otherwise sends without authenticating.
            if (!_mailOptions.SmtpUsername.IsNullOrWhiteSpace() && !_mailOptions.SmtpPassword.IsNullOrWhiteSpace())
            {
                smtpClient.Authenticate(_mailOptions.SmtpUsername, _mailOptions.SmtpPassword);
            }

            smtpClient.Send(email);

            email.Dispose();
        }
        catch (Exception ex)
        {
            // The message is disposed on both paths, so callers must not reuse it after a send.
            email.Dispose();
            _logger.LogError(ex, "Unable to send email");
            // Any exception from connecting, authenticating or sending is logged and reported as
            // false instead of being thrown.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Replace the tokens
    /// </summary>
    /// <param name="tokens"></param>
    /// <param name="body"></param>
    /// <returns></returns>
    private string ReplaceTokens(IEnumerable<EmailToken> tokens, string body) =>
        _tokenRegex.Replace(body,
            match =>
                tokens.Where(t => t.Key == match.Groups[1].Value)
                    .Select(t => t.Value)
                    .FirstOrDefault()
                    ?.ToString() ?? string.Empty);
}
