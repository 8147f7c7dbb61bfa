// Replacement for the FirmwareFile package, which no registry here serves: reads Intel HEX files.
namespace FirmwareFile
{
    public static class IntelFileLoader
    {
        public static Firmware Load(string path)
        {
            var memory = new SortedDictionary<ulong, byte>();
            ulong baseAddress = 0;
            // ":", then length, two address bytes, type, data and checksum.
            foreach (var (_, record, _) in Firmware.ReadRecords(path, ':', 1, 5, 0))
            {
                switch (record[3])
                {
                    case 0x00:
                        Firmware.Put(memory, baseAddress + (ulong)(record[1] << 8 | record[2]), record, 4, record[0]);
                        break;
                    case 0x01:
                        return Firmware.FromMemory(memory);
                    case 0x02:
                        baseAddress = (ulong)(record[4] << 8 | record[5]) << 4;
                        break;
                    case 0x04:
                        baseAddress = (ulong)(record[4] << 8 | record[5]) << 16;
                        break;
                }
            }
            return Firmware.FromMemory(memory);
        }
    }
}
