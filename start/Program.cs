// The start: plays the phone's part for the app. Arguments KEY=VALUE are the launch intent's extras (such as
// meet-item); commands come on standard input, one a line (see PhoneShell).
using System;

var shell = LivetimingMedleyReader.Start.PhoneShell.Start(args, Console.Out);
string line;
while ((line = Console.ReadLine()) != null && shell.Run(line))
{
}
shell.Stop();
