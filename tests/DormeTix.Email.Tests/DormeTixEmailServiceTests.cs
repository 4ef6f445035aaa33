/*
 * Composes the email service the way a site does, then checks what a real SMTP server receives.
 * Start writes the SMTP host and port into in-memory configuration, registers that configuration,
 * and runs AddComposers over this test assembly before building the provider. Each test starts a
 * netDumbster server, reads its port back, sends through the service and parses the captured raw
 * mail with MimeKit. One test changes configuration between two resolutions, and another disposes
 * the server before sending to check that failure comes back as false.
 */
using System.Text;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

using MimeKit;

using netDumbster.smtp;

using Xunit;

using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;

using DormeTix.Email.Models;
using EmailAddress = DormeTix.Email.Models.EmailAddress;
using DormeTix.Email.Services;

namespace DormeTix.Email.Tests;

/// <summary>
/// Builds the service as a site does, through Umbraco's AddComposers, and sends to a real SMTP server.
/// </summary>
public class DormeTixEmailServiceTests
{
    private static (IServiceProvider Services, IConfiguration Configuration) Start(int port)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["DormeTixMailSettings:SmtpServer"] = "127.0.0.1",
            ["DormeTixMailSettings:SmtpPort"] = port.ToString(),
        }).Build();
        // The same configuration instance is registered, so a test that writes to it later affects
        // services resolved afterwards.
        var services = new ServiceCollection().AddLogging().AddSingleton<IConfiguration>(configuration);

        var assemblyProvider = new DefaultUmbracoAssemblyProvider(typeof(DormeTixEmailServiceTests).Assembly, NullLoggerFactory.Instance, null);
        var typeLoader = new TypeLoader(new TypeFinder(NullLogger<TypeFinder>.Instance, assemblyProvider, null, null), NullLogger<TypeLoader>.Instance, null);
        // Composers must run before BuildServiceProvider, because the provider only contains
        // registrations made before it is built.
        new UmbracoBuilder(services, configuration, typeLoader).AddComposers();

        return (services.BuildServiceProvider(), configuration);
    }

    /// <summary>
    /// Each call builds a fresh container, so tests share no service instances.
    /// </summary>
    private static IDormeTixEmailService Service(int port) =>
        Start(port).Services.GetRequiredService<IDormeTixEmailService>();

    private static EmailMessage Message(string content = "Hello") => new()
    {
        FromAddresses = [new EmailAddress { Name = "Box Office", Address = "boxoffice@example.com" }],
        ToAddresses = [new EmailAddress { Name = "Ann", Address = "ann@example.com" }],
        Subject = "Your booking",
        Content = content,
    };

    /// <summary>
    /// Data holds the raw message text; converting it to UTF-8 bytes lets MimeKit parse the headers
    /// and MIME parts.
    /// </summary>
    private static MimeMessage Parse(SmtpMessage mail) =>
        MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(mail.Data)));

    [Fact]
    public void Composer_RegistersATransientService_SoAChangedSettingReachesTheNextOne()
    {
        // Two servers on distinct ports show, through their received counts, which port each send
        // used.
        using var first = SimpleSmtpServer.Start();
        using var second = SimpleSmtpServer.Start();
        var (services, configuration) = Start(first.Configuration.Port);

        Assert.True(services.GetRequiredService<IDormeTixEmailService>().SendPlainText(Message()));
        // The port changes after the first resolution, so the second send reaches the second
        // server only if resolution creates a new service that reads the current settings.
        configuration["DormeTixMailSettings:SmtpPort"] = second.Configuration.Port.ToString();
        Assert.True(services.GetRequiredService<IDormeTixEmailService>().SendPlainText(Message()));

        Assert.Equal(1, first.ReceivedEmailCount);
        Assert.Equal(1, second.ReceivedEmailCount);
    }

    [Fact]
    public void SendHtmlText_SendsAddressesHtmlBodyWithTokensReplacedAndAttachments()
    {
        using var server = SimpleSmtpServer.Start();
        // The tokens are given in a different order from the placeholders, and seats is an int,
        // yet the expected body reads "Ann has 2 seats" with ${missing} removed.
        var message = Message("<p>${name} has ${seats} seats${missing}.</p>");
        message.ToAddresses.Add(new EmailAddress { Name = "Bob", Address = "bob@example.com" });
        message.BccAddresses.Add(new EmailAddress { Name = "Audit", Address = "audit@example.com" });
        message.Tokens = [new EmailToken("seats", 2), new EmailToken("name", "Ann")];
        message.Attachments = [new EmailAttachment(new MemoryStream("row 4, seats 7-8"u8.ToArray()), "tickets.txt")];

        Assert.True(Service(server.Configuration.Port).SendHtmlText(message));

        var mail = Assert.Single(server.ReceivedEmail);
        // The Bcc reaches the envelope only, so netDumbster lists it apart from the To header.
        Assert.Equal("audit@example.com", Assert.Single(mail.BccAddresses).Address);
        var email = Parse(mail);
        Assert.Equal("\"Box Office\" <boxoffice@example.com>", email.From.ToString());
        Assert.Equal(["ann@example.com", "bob@example.com"], email.To.Mailboxes.Select(x => x.Address));
        // The Bcc header is absent from the message data even though the address was delivered.
        Assert.Empty(email.Bcc);
        Assert.Equal("Your booking", email.Subject);
        Assert.Equal("<p>Ann has 2 seats.</p>", email.HtmlBody);
        // An HTML send carries no plain-text alternative.
        Assert.Null(email.TextBody);
        var attachment = Assert.IsAssignableFrom<MimePart>(Assert.Single(email.Attachments));
        Assert.Equal("tickets.txt", attachment.FileName);
        using var content = new MemoryStream();
        // DecodeTo undoes the transfer encoding, such as base64, so the original bytes can be
        // compared directly.
        attachment.Content.DecodeTo(content);
        Assert.Equal("row 4, seats 7-8", Encoding.UTF8.GetString(content.ToArray()));
    }

    [Fact]
    public void SendPlainText_SendsATextBodyAndLeavesPlaceholdersWhenNoTokensAreGiven()
    {
        using var server = SimpleSmtpServer.Start();

        Assert.True(Service(server.Configuration.Port).SendPlainText(Message("Hello ${name}")));

        var email = Parse(Assert.Single(server.ReceivedEmail));
        // TrimEnd drops the line ending the text part ends with, and ${name} stays as written
        // because no tokens were given.
        Assert.Equal("Hello ${name}", email.TextBody.TrimEnd());
        Assert.Null(email.HtmlBody);
    }

    [Fact]
    public void Send_ReturnsFalseWithoutThrowing_WhenNoServerListens()
    {
        // Starting and then disposing a server gives a port that has no listener right afterwards.
        var server = SimpleSmtpServer.Start();
        var port = server.Configuration.Port;
        server.Dispose();
        var service = Service(port);

        // Both send methods report the connection failure as false instead of throwing.
        Assert.False(service.SendHtmlText(Message()));
        Assert.False(service.SendPlainText(Message()));
    }
}
