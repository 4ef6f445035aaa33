/*
 * Holds the SMTP connection settings, bound from the configuration section named by MailSettings.
 */
namespace DormeTix.Email.Configuration;

public class MailOptions
{
    public const string MailSettings = "DormeTixMailSettings";

    public string SmtpServer { get; set; } = "localhost";

    public int SmtpPort { get; set; } = 25;

    /// <summary>
    /// Left null when unset, so authentication is skipped.
    /// </summary>
    public string SmtpUsername { get; set; }

    public string SmtpPassword { get; set; }

    public bool SmtpUseSsl { get; set; } = false;
}
