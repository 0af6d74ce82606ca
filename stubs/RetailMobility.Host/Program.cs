// Start of the program here: the host device stand-in, with the console as its screen and keypad.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace RetailMobility.Host
{
    public static class Program
    {
        public static void Main()
        {
            using (var hdDevice = new HostDevice())
            {
                hdDevice.Start();
                string strScreen = hdDevice.Screen();
                Console.Write(strScreen);

                // The keypad is read on a thread of its own, so that the app can also close while
                // the host waits for a command (the PC's kill).
                var bcLines = new BlockingCollection<string>();
                new Thread(() =>
                {
                    string strRead;
                    while ((strRead = Console.ReadLine()) != null)
                        bcLines.Add(strRead);
                    bcLines.CompleteAdding();
                }) { IsBackground = true }.Start();

                while (!hdDevice.HasQuit && !bcLines.IsCompleted)
                {
                    if (bcLines.TryTake(out string strLine, 250))
                        Console.Write(strScreen = hdDevice.Run(strLine));
                }
                if (hdDevice.HasQuit && !strScreen.Contains("(app closed)"))
                    Console.Write(hdDevice.Screen());
            }
        }
    }
}
