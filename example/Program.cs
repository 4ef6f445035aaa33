/*
 * Builds a host rooted at the app's base directory and runs Umbraco's composer discovery so that
 * composers register the email service into the host's services. After the host is built, it fills
 * an EmailMessage from the Message, Tokens and Attachments configuration sections. It then sends
 * that message as HTML or plain text, depending on the Html setting, and the exit code reports the
 * outcome.
 */
using System.Reflection;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;

using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;

using DormeTix.Email.Models;
using DormeTix.Email.Services;

// Plays the Umbraco site's part: configuration as a site reads it, Umbraco's own startup finding the
// composers, then the site's code sending one message built from configuration.
var host = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { Args = args, ContentRootPath = AppContext.BaseDirectory });

// Composer discovery starts from the entry assembly, so composers in the assemblies it brings in
// can be found.
var assemblyProvider = new DefaultUmbracoAssemblyProvider(Assembly.GetEntryAssembly(), NullLoggerFactory.Instance, null);
var typeLoader = new TypeLoader(new TypeFinder(NullLogger<TypeFinder>.Instance, assemblyProvider, null, null), NullLogger<TypeLoader>.Instance, null);
// This must run before host.Build(), because registrations added to the collection after the
// provider exists are not seen.
new UmbracoBuilder(host.Services, host.Configuration, typeLoader).AddComposers();

using var app = host.Build();

var configuration = host.Configuration;
// Get returns null when the Message section is absent or empty, so an empty default message is
// used instead.
var message = configuration.GetSection("Message").Get<EmailMessage>() ?? new EmailMessage();
// Each child key becomes a token name and its value becomes the replacement, so Tokens:name = Ann
// yields EmailToken("name", "Ann").
message.Tokens = configuration.GetSection("Tokens").GetChildren().Select(x => new EmailToken(x.Key, x.Value)).ToList();
// Each value is a file path that is opened for reading and attached under its bare name, so
// files/tickets.txt is attached as tickets.txt.
message.Attachments = configuration.GetSection("Attachments").GetChildren()
    .Select(x => new EmailAttachment(File.OpenRead(x.Value), Path.GetFileName(x.Value))).ToList();

var emailService = app.Services.GetRequiredService<IDormeTixEmailService>();
// GetValue<bool> gives false when Html is missing, so plain text is the default.
var sent = configuration.GetValue<bool>("Html") ? emailService.SendHtmlText(message) : emailService.SendPlainText(message);

Console.WriteLine(sent ? "Sent" : "Not sent");
// The exit code is 0 when sent and 1 otherwise.
return sent ? 0 : 1;
