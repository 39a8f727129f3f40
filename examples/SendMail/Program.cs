// Does the host database application's part: creates ValviNo.API and calls SendMail with plain strings.
// Usage: SendMail <message file> <config file> <body file>
using System;
using System.IO;

ValviNo.API api = new ValviNo.API();
Console.WriteLine("ValviNo " + api.Version);
// The host hands its lines over joined by '\n'
string message = String.Join("\n", File.ReadAllLines(args[0]));
string config = String.Join("\n", File.ReadAllLines(args[1]));
Console.WriteLine(api.SendMail(message, config, File.ReadAllText(args[2])));
