// Stand-in for the device's boot loader, run on the far side of a pseudo-terminal (stdin and
// stdout): it takes the frames that MainForm writes (STX, a two-byte big-endian length, then that
// many bytes ending in ETX and a check byte) into 1 MiB of flash, and at the end record writes
// its flash up to the end address to the file named on its command line.
using System.Globalization;
using System.Text;

namespace Device
{
    internal static class Program
    {
        const int FlashSize = 1 << 20;
        const byte Ack = 0x06;
        const byte Refused = 33;

        static readonly Stream input = Console.OpenStandardInput();

        static int Main(string[] args)
        {
            var flash = new byte[FlashSize];
            var output = Console.OpenStandardOutput();
            int first;
            while ((first = input.ReadByte()) >= 0)
            {
                if (first != 0x02)
                {
                    continue;
                }
                var length = Read(2);
                var frame = length == null ? null : Read(length[0] << 8 | length[1]);
                if (frame == null)
                {
                    break;
                }
                // "??" then the record type, then its fields.
                string type = frame.Length < 4 ? "" : Encoding.ASCII.GetString(frame, 2, 2);
                byte reply;
                if (type == "S0")
                {
                    flash = Enumerable.Repeat((byte)0xFF, FlashSize).ToArray();
                    continue;
                }
                else if (type == "S2")
                {
                    reply = WriteRecord(flash, frame) ? Ack : Refused;
                }
                else if (type == "S9" && frame.Length >= 24 && Hex(frame, 10, 6, out long end) && Hex(frame, 16, 8, out long total))
                {
                    File.WriteAllBytes(args[0], flash.Take((int)end).ToArray());
                    reply = flash.Sum(b => (long)b) == total ? Ack : Refused;
                }
                else
                {
                    reply = Refused;
                }
                output.WriteByte(reply);
                output.Flush();
            }
            return 0;
        }

        /// <summary>
        /// "??S2", six hex digits of address, the data, ETX and the check byte.
        /// </summary>
        static bool WriteRecord(byte[] flash, byte[] frame)
        {
            int count = frame.Length - 12;
            if (count < 0 || frame[frame.Length - 2] != 0x03 || !Hex(frame, 4, 6, out long address) || address + count > FlashSize)
            {
                return false;
            }
            Array.Copy(frame, 10, flash, address, count);
            return true;
        }

        static bool Hex(byte[] frame, int from, int digits, out long value)
        {
            return long.TryParse(Encoding.ASCII.GetString(frame, from, digits), NumberStyles.AllowHexSpecifier, null, out value);
        }

        static byte[]? Read(int count)
        {
            var bytes = new byte[count];
            for (int done = 0, n; done < count; done += n)
            {
                if ((n = input.Read(bytes, done, count - done)) <= 0)
                {
                    return null;
                }
            }
            return bytes;
        }
    }
}
