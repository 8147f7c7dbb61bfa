// Replacement for the FirmwareFile package, which no registry here serves: reads Motorola
// S-record files.
namespace FirmwareFile
{
    public static class MotorolaFileLoader
    {
        public static Firmware Load(string path)
        {
            var memory = new SortedDictionary<ulong, byte>();
            // "S" and the type, then count, address, data and checksum; the count covers all that
            // follows it.
            foreach (var (line, record, lineNumber) in Firmware.ReadRecords(path, 'S', 2, 1, 0xFF))
            {
                // S1, S2 and S3 carry data behind 16-, 24- and 32-bit addresses; the others none.
                int addressSize = line[1] - '0' + 1;
                if (addressSize < 2 || addressSize > 4)
                {
                    continue;
                }
                if (record.Length < addressSize + 2)
                {
                    throw Firmware.Fault(lineNumber, "does not fit its length");
                }
                ulong address = 0;
                for (int i = 1; i <= addressSize; i++)
                {
                    address = address << 8 | record[i];
                }
                Firmware.Put(memory, address, record, 1 + addressSize, record.Length - addressSize - 2);
            }
            return Firmware.FromMemory(memory);
        }
    }
}
