using System.IO;

namespace Diagnostic
{
    /// <summary>
    /// The mouse test: reads 3-byte PS/2 packets from a mouse device, such as /dev/input/mice.
    /// </summary>
    public unsafe struct TestEvent
    {
        /// <summary>
        /// Returns 1 once every button bit in test has been seen pressed, 0 when the device ends
        /// first. A device that cannot be opened throws. reserved has no behaviour.
        /// </summary>
        public int RunTest(int test, sbyte* devId, int reserved)
        {
            int pressed = 0;
            byte[] packet = new byte[3];

            using (FileStream device = File.OpenRead(new string(devId)))
            {
                while ((pressed & test) != test)
                {
                    if (device.ReadAtLeast(packet, 3, false) < 3)
                        return 0;

                    // Byte 0: bit 0 left, bit 1 right, bit 2 middle.
                    pressed |= packet[0] & 7;
                }
            }

            return 1;
        }
    }
}
