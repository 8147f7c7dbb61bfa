// Replacement for the FirmwareFile package, which no registry here serves: reads a raw binary
// file as one block.
namespace FirmwareFile
{
    public static class BinaryFileLoader
    {
        public static Firmware Load(string path)
        {
            return new Firmware([new FirmwareBlock(File.ReadAllBytes(path))]);
        }
    }
}
