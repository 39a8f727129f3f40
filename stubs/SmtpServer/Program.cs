// Stand-in for the mail server that the host's config names. It hands the SMTP work on to netDumbster,
// listens on a loopback port (the first argument, default 2525), prints the raw data of each message
// as it arrives, and runs until it is stopped.
using System;
using System.Net;
using System.Threading;
using netDumbster.smtp;

int port = args.Length > 0 ? Int32.Parse(args[0]) : 2525;
SimpleSmtpServer server = Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(port).Build();
server.MessageReceived += (sender, e) => Console.WriteLine(e.Message.Data);
Console.WriteLine("Stand-in SMTP server on 127.0.0.1:" + port + ", Ctrl+C stops it");
Thread.Sleep(Timeout.Infinite);
