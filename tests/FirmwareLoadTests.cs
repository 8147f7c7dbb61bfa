/*
 * Loads small firmware files through MainForm's non-public FWLoad, checking the blocks each file
 * type gives and the line numbers in load errors.
 */
using System.Reflection;
using FirmwareDownloadCOM;
using FirmwareFile;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FirmwareLoadTests
{
    /// <summary>
    /// Writes a file and loads it through MainForm's own FWLoad, which picks the loader by extension.
    /// </summary>
    static Firmware Load(string name, params string[] lines)
    {
        var path = Path.Combine(Path.GetTempPath(), name);
        File.WriteAllLines(path, lines);
        var fwLoad = typeof(MainForm).GetMethod("FWLoad", BindingFlags.NonPublic | BindingFlags.Static);
        try
        {
            return (Firmware)fwLoad.Invoke(null, [path]);
        }
        catch (TargetInvocationException e)
        {
            // Rethrows the loader's own exception so callers see InvalidDataException, not
            // TargetInvocationException.
            throw e.InnerException;
        }
    }

    static byte[][] Blocks(Firmware fw) => fw.Blocks.Select(b => b.Data).ToArray();

    [Fact]
    public void IntelHexWithExtendedAddressAndGapGivesTwoBlocksInAddressOrder()
    {
        // The 04 record sets base 0x10000, so data at 0x10010, 0x10000 and 0x10004 sorts into 1..6
        // and 7, 8, and the record after the end record is never parsed.
        var fw = Load("fw.hex", ":020000040001F9", ":020010000708DF", ":0400000001020304F2", ":020004000506EF", ":00000001FF", ":010020009946");

        Assert.Equal([[1, 2, 3, 4, 5, 6], [7, 8]], Blocks(fw));
    }

    [Fact]
    public void MotorolaRecordsWith16And32BitAddressesGiveTheirBlocks()
    {
        // S0, S9 and S7 carry no data; the two S1 records abut at 0x0104, while the S3 ones at
        // 0x20000 and 0x30000 leave a gap.
        var s19 = Load("fw.S19", "S005000066771D", "S14F47E8DD4C67BDE0", "S10501040E0FD8", "S9030000FC");
        var s37 = Load("fw.s37", "S307000200001122C3", "S3060003000033C3", "S70500000000FA");

        Assert.Equal([[0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F]], Blocks(s19));
        Assert.Equal([[0x11, 0x22], [0x33]], Blocks(s37));
    }

    [Fact]
    public void UnlistedExtensionIsLoadedAsOneBinaryBlock()
    {
        var fw = Load("fw.bin", ":00000001FF", "S9030000FC");

        Assert.Equal([File.ReadAllBytes(Path.Combine(Path.GetTempPath(), "fw.bin"))], Blocks(fw));
    }

    [Fact]
    public void BadRecordsThrowWithTheirLineNumber()
    {
        Assert.Contains("Line 2", Assert.Throws<InvalidDataException>(() => Load("bad.hex", ":020000040001F9", ":020010000708DE")).Message);
        Assert.Contains("Line 1", Assert.Throws<InvalidDataException>(() => Load("bad.mot", "S10801000A0B0C0DC9")).Message);
        Assert.Contains("Line 3", Assert.Throws<InvalidDataException>(() => Load("bad.srec", "S005000066771D", "", "0A0B")).Message);
    }
}
