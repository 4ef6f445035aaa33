// Stand-in for the site's SMTP server: netDumbster's in-process server takes mail on localhost and
// prints it instead of delivering it. Usage: dotnet run --project stubs/SmtpSink [-- port]
using System.Net;

using netDumbster.smtp;

var port = args.Length > 0 ? int.Parse(args[0]) : 2525;

using var server = Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(port).Build();

server.MessageReceived += (_, e) =>
{
    Console.WriteLine($"Mail from {e.Message.FromAddress} to {string.Join(", ", e.Message.ToAddresses.Concat(e.Message.CcAddresses).Concat(e.Message.BccAddresses))}");
    Console.WriteLine(e.Message.Data);
};

Console.WriteLine($"SMTP stand-in listening on localhost:{port}; stop it with Ctrl+C");
Thread.Sleep(Timeout.Infinite);
