/*
 * Drives a shown MainForm by its buttons, port list and dialogs, then checks control state, the
 * listed chunk addresses, Globals.fw_download_ok and the flash image the device writes to
 * DEVICE_FLASH. A UI-thread timer answers each modal window while the click's modal loop runs. The
 * tests use /proc, libc readlink and socat, so they need Linux.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using FirmwareDownloadCOM;
using Xunit;

/// <summary>
/// Drives the real MainForm as a user would. The upload tests need the stand-in device: run them
/// through stubs/Device/with-device.sh, which sets DEVICE_PORT and DEVICE_FLASH.
/// </summary>
public class MainFormTests : IDisposable
{
    static readonly string Port = Environment.GetEnvironmentVariable("DEVICE_PORT");
    /// <summary>
    /// The constructor deletes this before every test, so it must be set even where nothing
    /// uploads.
    /// </summary>
    static readonly string Flash = Environment.GetEnvironmentVariable("DEVICE_FLASH");

    readonly MainForm form = new MainForm();

    public MainFormTests()
    {
        // PerformClick raises Click only on a visible control, so the form is shown first.
        form.Show();
        File.Delete(Flash);
    }

    public void Dispose() => form.Dispose();

    Control Find(string name) => form.Controls[name];

    /// <summary>
    /// Runs a click while a timer answers the modal window it opens; returns whether one opened.
    /// </summary>
    static bool ClickAnswering(Control button, Action<Form> answer)
    {
        // The timer ticks only while messages are pumped, as in the modal loop the click starts,
        // and a click that opens no modal leaves opened false.
        bool opened = false;
        using var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            var modal = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
            if (modal != null)
            {
                timer.Stop();
                opened = true;
                answer(modal);
            }
        };
        timer.Start();
        ((Button)button).PerformClick();
        return opened;
    }

    void ChoosePortAndFile(string path)
    {
        var ports = (ComboBox)Find("comboBoxPorts");
        // Raises the protected OnClick as a user's click would, so the form lists ports before
        // Port is picked from them.
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ports, [EventArgs.Empty]);
        ports.SelectedItem = Port;
        ClickAnswering(Find("buttonFileSelect"), dialog =>
        {
            dialog.ActiveControl.Text = path;
            ((Button)dialog.AcceptButton).PerformClick();
        });
    }

    /// <summary>
    /// Clicks download and closes the first modal window; every test expects one to open.
    /// </summary>
    bool Upload() => ClickAnswering(Find("buttonFWD"), box => box.Close());

    [DllImport("libc")]
    static extern int readlink(string path, byte[] target, int size);

    /// <summary>
    /// The files this process holds open, as the paths they resolve to.
    /// </summary>
    static IEnumerable<string> OpenFiles() => Directory.GetFiles("/proc/self/fd").Select(Target);

    /// <summary>
    /// readlink returns the byte count with no terminating zero, or -1, clamped so a failure gives
    /// an empty string.
    /// </summary>
    static string Target(string link)
    {
        var target = new byte[256];
        return Encoding.ASCII.GetString(target, 0, Math.Max(0, readlink(link, target, target.Length)));
    }

    /// <summary>
    /// Writes Intel HEX to a fixed temp path: a base-0 extended address, data records of up to 16
    /// bytes and an end record; only 16 address bits are kept.
    /// </summary>
    static string HexFile(params (int Address, byte[] Data)[] blocks)
    {
        var lines = new List<string> { ":020000040000FA" };
        foreach (var (address, data) in blocks)
        {
            for (int at = 0; at < data.Length; at += 16)
            {
                var bytes = data.Skip(at).Take(16).ToArray();
                byte[] record = [(byte)bytes.Length, (byte)((address + at) >> 8), (byte)(address + at), 0, .. bytes];
                // The negated sum makes all bytes sum to 0 mod 256: three bytes 1, 2, 3 at address
                // 0 give :03000000010203F7.
                lines.Add(":" + BitConverter.ToString([.. record, (byte)-record.Sum(b => b)]).Replace("-", ""));
            }
        }
        lines.Add(":00000001FF");
        var path = Path.Combine(Path.GetTempPath(), "upload.hex");
        File.WriteAllLines(path, lines);
        return path;
    }

    [Fact]
    public void StartsWithTitleIconAndButtonsDisabled()
    {
        Assert.Equal("SportFirmwareUpdater", form.Text);
        Assert.Equal(new Size(32, 32), form.Icon.Size);
        Assert.False(Find("buttonFileSelect").Enabled);
        Assert.False(Find("buttonFWD").Enabled);
    }

    [Fact]
    public void ChoosingTheDevicePortAndAFileEnablesUpload()
    {
        var path = HexFile((0, [1, 2, 3]));

        ChoosePortAndFile(path);

        Assert.Contains(Port, ((ComboBox)Find("comboBoxPorts")).Items.Cast<string>());
        Assert.True(Find("buttonFileSelect").Enabled);
        Assert.Equal(path, Find("labelFil").Text);
        Assert.True(Find("buttonFWD").Enabled);
    }

    /// <summary>
    /// The expected image puts the 40-byte block at 0x600, the first 512-byte boundary past the
    /// first block's 1100 = 0x44C bytes, not at 0x8000; the blank chunk at 0x200 goes unlisted and
    /// gaps stay 0xFF.
    /// </summary>
    [Fact]
    public void UploadWritesTheFirmwareIntoTheDeviceFlashTwiceInARow()
    {
        // 1100 bytes whose second 512-byte chunk is blank, then 40 bytes after a gap.
        var first = Enumerable.Range(0, 1100).Select(i => i >= 512 && i < 1024 ? (byte)0xFF : (byte)(i % 251)).ToArray();
        var second = Enumerable.Range(0, 40).Select(i => (byte)(200 - i)).ToArray();
        var expected = Enumerable.Repeat((byte)0xFF, 0x628).ToArray();
        first.CopyTo(expected, 0);
        second.CopyTo(expected, 0x600);
        ChoosePortAndFile(HexFile((0, first), (0x8000, second)));

        for (int upload = 0; upload < 2; upload++)
        {
            File.Delete(Flash);
            Assert.True(Upload());
            Assert.Equal(expected, File.ReadAllBytes(Flash));
            Assert.Equal(["600", "400", "0"], ((ListBox)Find("listBox1")).Items.Cast<string>());
            Assert.True(Globals.fw_download_ok);
        }
    }

    [Fact]
    public void UploadWithoutAWorkingPortSendsNothing()
    {
        ChoosePortAndFile(HexFile((0, [1, 2, 3])));
        var ports = Find("comboBoxPorts");

        // An empty and an unknown port name both end in a message box; the unknown one takes at
        // least a second.
        ports.Text = "";
        Assert.True(Upload());

        ports.Text = Port + "9";
        var watch = System.Diagnostics.Stopwatch.StartNew();
        Assert.True(Upload());
        Assert.True(watch.ElapsedMilliseconds >= 1000);

        Assert.False(File.Exists(Flash));
        Assert.Empty(((ListBox)Find("listBox1")).Items);
    }

    [Fact]
    public void FirmwareFillsTheOneMegabyteFlashAndPastItIsRefusedByTheDevice()
    {
        var path = Path.Combine(Path.GetTempPath(), "large.bin");
        // All 0xFF but the last byte, so only the last 512-byte chunk, at 0xFFE00, is listed.
        byte[] full = [.. Enumerable.Repeat((byte)0xFF, (1 << 20) - 1), 0x00];
        File.WriteAllBytes(path, full);
        ChoosePortAndFile(path);

        Assert.True(Upload());

        Assert.Equal(["FFE00"], ((ListBox)Find("listBox1")).Items.Cast<string>());
        Assert.Equal(full, File.ReadAllBytes(Flash));
        Assert.True(Globals.fw_download_ok);

        // One byte more puts a chunk at 0x100000, which the device refuses as it passes 1 MiB.
        File.WriteAllBytes(path, [.. Enumerable.Repeat((byte)0xFF, 1 << 20), 0x00]);
        Assert.True(Upload());

        Assert.Equal(["100000"], ((ListBox)Find("listBox1")).Items.Cast<string>());
        Assert.False(Globals.fw_download_ok);
    }

    [Fact]
    public void AFileThatFailsToLoadIsReportedAndLeavesThePortClosed()
    {
        var path = Path.Combine(Path.GetTempPath(), "broken.hex");
        // These bytes sum to 0xFF, not 0 mod 256, so loading throws.
        File.WriteAllLines(path, [":020010000708DE"]);
        ChoosePortAndFile(path);

        Assert.True(Upload());

        Assert.DoesNotContain(Target(Port), OpenFiles());
        Assert.False(File.Exists(Flash));
    }

    [Fact]
    public void UploadToADeviceThatDoesNotAnswerFailsAfterTenSeconds()
    {
        // A device that stays silent for 40 seconds, then answers every second.
        var port = Path.Combine(Path.GetTempPath(), "slow-port");
        // Two uploads of at most 15 s each end within the device's 40 s silence, so no reply
        // arrives while the test runs.
        using var device = Process.Start("socat", $"pty,raw,echo=0,link={port} \"SYSTEM:sleep 40; while echo; do sleep 1; done\"");
        while (!File.Exists(port))
        {
            Thread.Sleep(100);
        }
        var blank = Path.Combine(Path.GetTempPath(), "blank.bin");
        File.WriteAllBytes(blank, [.. Enumerable.Repeat((byte)0xFF, 512)]);

        // A blank file sends only the end record; a file of two chunks waits for the first reply alone.
        foreach (var path in new[] { blank, HexFile((0, new byte[600])) })
        {
            ChoosePortAndFile(path);
            // Replaces the chosen port with the silent pty's path.
            Find("comboBoxPorts").Text = port;
            var watch = Stopwatch.StartNew();
            Assert.True(Upload());
            Assert.InRange(watch.ElapsedMilliseconds, 10000, 15000);
            Assert.False(Globals.fw_download_ok);
        }
        device.Kill();
    }
}
