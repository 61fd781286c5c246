// The start of the stand-in device: installs and runs the app (assembly LanlaLix), reading the
// user's commands from standard input.
using System;
using System.Reflection;

return StandIn.Phone.Run(Assembly.Load("LanlaLix"), args, Console.In, Console.Out);
