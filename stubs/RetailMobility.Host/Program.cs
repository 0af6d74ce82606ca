// Start of the program here: the host device stand-in, with the console as its screen and keypad.
using System;

namespace RetailMobility.Host
{
    public static class Program
    {
        public static void Main()
        {
            using (var hdDevice = new HostDevice())
            {
                hdDevice.Start();
                Console.Write(hdDevice.Screen());

                string strLine;
                while (!hdDevice.HasQuit && (strLine = Console.ReadLine()) != null)
                    Console.Write(hdDevice.Run(strLine));
            }
        }
    }
}
