// Replacement for the FirmwareFile package, which no registry here serves: a firmware image as
// memory blocks in address order, and the parts its loaders share.
namespace FirmwareFile
{
    public class FirmwareBlock
    {
        internal FirmwareBlock(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }

    public class Firmware
    {
        internal Firmware(List<FirmwareBlock> blocks)
        {
            Blocks = blocks;
        }

        public List<FirmwareBlock> Blocks { get; }

        /// <summary>
        /// Bytes that follow on from the previous ones extend its block; a gap starts a new block.
        /// </summary>
        internal static Firmware FromMemory(SortedDictionary<ulong, byte> memory)
        {
            var blocks = new List<FirmwareBlock>();
            var run = new List<byte>();
            ulong start = 0;
            foreach (var cell in memory)
            {
                if (run.Count > 0 && cell.Key != start + (ulong)run.Count)
                {
                    blocks.Add(new FirmwareBlock(run.ToArray()));
                    run.Clear();
                }
                if (run.Count == 0)
                {
                    start = cell.Key;
                }
                run.Add(cell.Value);
            }
            if (run.Count > 0)
            {
                blocks.Add(new FirmwareBlock(run.ToArray()));
            }
            return new Firmware(blocks);
        }

        internal static void Put(SortedDictionary<ulong, byte> memory, ulong address, byte[] record, int from, int count)
        {
            for (int i = 0; i < count; i++)
            {
                memory[address + (ulong)i] = record[from + i];
            }
        }

        /// <summary>
        /// Reads each record of a text firmware file: its mark, then hex digit pairs whose first
        /// byte counts all but <paramref name="uncounted"/> of them and whose sum ends in
        /// <paramref name="checksumSum"/>. Blank lines are passed over.
        /// </summary>
        internal static IEnumerable<(string Line, byte[] Record, int LineNumber)> ReadRecords(string path, char mark, int digitsFrom, int uncounted, int checksumSum)
        {
            int lineNumber = 0;
            foreach (var text in File.ReadLines(path))
            {
                lineNumber++;
                var line = text.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line.Length < digitsFrom || char.ToUpper(line[0]) != mark)
                {
                    throw Fault(lineNumber, "is no record");
                }
                var record = ParseHex(line.Substring(digitsFrom), lineNumber);
                if (record.Length == 0 || record.Length != record[0] + uncounted)
                {
                    throw Fault(lineNumber, "does not fit its length");
                }
                if (record.Sum(b => b) % 256 != checksumSum)
                {
                    throw Fault(lineNumber, "has a wrong checksum");
                }
                yield return (line, record, lineNumber);
            }
        }

        static byte[] ParseHex(string digits, int lineNumber)
        {
            if (digits.Length % 2 != 0)
            {
                throw Fault(lineNumber, "has an odd number of hex digits");
            }
            var bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(digits.Substring(2 * i, 2), System.Globalization.NumberStyles.AllowHexSpecifier, null, out bytes[i]))
                {
                    throw Fault(lineNumber, "holds a character that is no hex digit");
                }
            }
            return bytes;
        }

        internal static InvalidDataException Fault(int lineNumber, string what)
        {
            return new InvalidDataException($"Line {lineNumber} {what}");
        }
    }
}
