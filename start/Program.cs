// The start: plays the phone's part for the app. Arguments KEY=VALUE are the launch intent's extras (such as
// meet-item); commands come on standard input, one a line (see PhoneShell). Without an answer from the licence
// server the app is not started.
using System;

var shell = LivetimingMedleyReader.Start.PhoneShell.Start(args, Console.Out);
if (shell == null)
    return 1;
string line;
while ((line = Console.ReadLine()) != null && shell.Run(line))
{
}
shell.Stop();
return 0;
