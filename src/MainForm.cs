/*
 * Lets the user pick a serial port and a firmware file, then uploads the file to a device over
 * that port. The upload loads the image, computes a running byte sum over it, and sends a start
 * frame twice. It then sends one data frame per 512-byte chunk that holds any byte other than
 * 0xFF, waiting for a reply after each one, and finishes with an end frame that carries the last
 * end address and the sum. The Globals fields fw_download_ok, no_reply and endadress carry state
 * between the frame writers and the click handler. The controls unlock in order: choosing a port
 * enables file selection, and choosing a file enables Upload.
 */
using FirmwareFile;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace FirmwareDownloadCOM
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Array.Sort compares strings by text, not by number, so "COM10" comes before "COM2".
        /// </summary>
        private void FindSerPorts()
        {
            string[] SerialPorts = SerialPort.GetPortNames();
            Array.Sort(SerialPorts);
            comboBoxPorts.Items.Clear();
            comboBoxPorts.Items.AddRange(SerialPorts);
        }

        /// <summary>
        /// The list is rebuilt on every click of the combo box, so ports attached since the last
        /// click show up.
        /// </summary>
        private void PortClick(object sender, EventArgs e)
        {
            FindSerPorts();
        }

        private void buttonFileSelect_Click(object sender, EventArgs e)
        {
            openFileDialog1.Filter = "mot files (*.MOT)|*.mot|All files (*.*)|*.*";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.FileName = "";

            // Upload is enabled only after a file is confirmed; cancelling leaves the label and
            // buttons as they were.
            if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
            {
                labelFil.Text = openFileDialog1.FileName;
                buttonFWD.Enabled = true;
            }
        }

        /// <summary>
        /// The loader is chosen by the lower-cased extension, so "FW.S19" goes to the Motorola
        /// loader, while an unknown or missing extension falls through to the binary loader.
        /// </summary>
        private static FirmwareFile.Firmware FWLoad(string filepath)
        {
            var type = Path.GetExtension(filepath).ToLower();
            switch (type)
            {
                case ".hex":
                    return IntelFileLoader.Load(filepath);
                case ".srec":
                case ".s19":
                case ".s28":
                case ".s37":
                case ".mot":
                    return MotorolaFileLoader.Load(filepath);
                default:
                    return BinaryFileLoader.Load(filepath);
            }
        }

        private int CalcFWBCC(FirmwareFile.Firmware fw)
        {
            // Each byte adds db - 255, so a 0xFF byte leaves the sum unchanged. For example, bytes
            // 0x00 and 0x10 give 267386880 - 255 - 239 = 267386386. Every byte of every block is
            // counted, including all-0xFF chunks that are never sent.
            int totalBCC = 267386880;

            foreach (var block in fw.Blocks)
            {
                foreach (var db in block.Data)
                {
                    totalBCC = totalBCC - 255 + db;
                }
            }
           
            return totalBCC;
        }

        private void buttonFWD_Click(object sender, EventArgs e)
        {
            // The flags are reset for each upload, and any SW_Write or SW_Write_S9 reply, or a
            // reply that never comes, can clear fw_download_ok.
            Globals.fw_download_ok = true;
            Globals.no_reply = false;

            // The check uses Text rather than the selected item, so a port name typed into the box
            // also passes.
            if (comboBoxPorts.Text == "") 
            {
                MessageBox.Show("You must select a COM port");
                return;
            }

            if (labelFil.Text == "")
            {
                MessageBox.Show("You must select a file");
                return;
            }

            Cursor.Current = Cursors.WaitCursor;

            // The port is disposed, and so closed, however the method ends.
            using SerialPort serialPort1 = new SerialPort();
            serialPort1.PortName = comboBoxPorts.Text;
            serialPort1.BaudRate = 115200;
            serialPort1.Parity = Parity.None;
            serialPort1.DataBits = 8;
            serialPort1.DtrEnable = false;

            try
            {
                // A failed open is retried once after one second. Exceptions of other types are
                // not caught here.
                serialPort1.Open();
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                try
                {
                    Thread.Sleep(1000);
                    serialPort1.Open();
                }
                catch (Exception retryEx) when (retryEx is IOException or UnauthorizedAccessException)
                {
                    MessageBox.Show("Problems with COM port, please try again");
                    return;
                }
            }

            FirmwareFile.Firmware fw;
            try
            {
                // Exceptions of other types propagate, but the using declaration still disposes
                // the port.
                fw = FWLoad(labelFil.Text);
            }
            catch (Exception ex) when (ex is IOException or InvalidDataException)
            {
                // A file that can't be read, or has a broken record, ends the upload here.
                MessageBox.Show("Problems with the file: " + ex.Message);
                return;
            }
            int complbcc = CalcFWBCC(fw);
            // SW_Write_S0 reads no reply, so any bytes the device sends back stay in the receive
            // buffer, and they are what the first SW_Write checks.
            SW_Write_S0(serialPort1, complbcc);
            SW_Write_S0(serialPort1, complbcc);


            // The address counts from zero across all blocks in order, and each block's own start
            // address is not used.
            ulong addr = 0x000000;

            listBox1.Items.Clear();

            foreach (FirmwareFile.FirmwareBlock block in fw.Blocks)
            {
                var chunkSize = 512;

                Boolean kollasdata = false;

                // Chunk yields arrays of 512 bytes; only the last chunk of a block can be shorter.
                foreach (byte[] data in block.Data.Chunk(chunkSize))
                {
                    kollasdata = false;

                    foreach (byte db in data)
                    {
                        if (db != 0xff)
                        {
                            kollasdata = true;
                            break;
                        }

                    }

                    // A chunk made only of 0xFF bytes is not sent, but its address range is still
                    // counted.
                    if (kollasdata == true)
                    {
                        // This ends up holding the end of the last chunk sent. For example, 512
                        // bytes at 0x400 give 0x600.
                        Globals.endadress = addr + (ulong)data.Length;

                        // For a 512-byte chunk, iLen is 524. That equals the 527-byte frame minus
                        // the start byte and the two length bytes, as long as the address fits in
                        // six digits.
                        SW_Write(serialPort1, data, data.Length + 12, addr);
                        // Inserting at index 0 shows the newest address at the top.
                        listBox1.Items.Insert(0,string.Format("{0:X}",addr));
                    }

                    // The address always advances by 512, even after a shorter last chunk or a
                    // skipped chunk.
                    addr += (ulong)chunkSize;
                }

            }

            Thread.Sleep(1000);
            SW_Write_S9(serialPort1,complbcc);
        

            Cursor.Current = Cursors.Default;
            // The flag can be cleared by a reply whose first byte is 33, or by a missing reply,
            // after any data frame or the end frame.
            if (Globals.fw_download_ok == false)
            {
                MessageBox.Show("Something went wrong");
            }
            else
            {
                MessageBox.Show("Firmware download finished");
            }
                serialPort1.Close();

        }

       

        private static void PrintByteArray(byte[] bytes)
        {
            var sb = new StringBuilder("DataUt = (");
            foreach (var b in bytes)
            {
                if (b < 0x20 || b > 0x7e)
                {
                    sb.Append("#$" + b.ToString("X").PadLeft(2, '0') + ", ");
                }
                else
                {
                    sb.Append("'" + Convert.ToChar(b) + "', ");
                }
            }
            sb.Append("}");
        }


        /// <summary>
        /// Builds a 30-byte start frame and writes it without waiting for any reply. The frame is
        /// 19 fixed bytes, eight hex digits of totalBCC at indexes 19 to 26, a fixed byte at 27,
        /// ETX, and one trailing byte.
        /// </summary>
        private static void SW_Write_S0(SerialPort serport, int totalBCC)
        {

            byte[] ETX = [0x03];

          

            byte[] StartASCII = new byte[28];
            StartASCII[0] = 0x02;        // 1
            StartASCII[1] = 0x00;        // 2
            StartASCII[2] = 0x1b; //27;  // 3
            StartASCII[3] = 0x3f;        // 4
            StartASCII[4] = 0x3f;        // 5
            StartASCII[5] = 0x53;        // 6
            StartASCII[6] = 0x30;        // 7
            StartASCII[7] = 0x30;        // 8
            StartASCII[8] = 0x30;        // 9
            StartASCII[9] = 0x41;        // 10
            StartASCII[10] = 0x30;       // 11
            StartASCII[11] = 0x30;       // 12
            StartASCII[12] = 0x30;       // 13 
            StartASCII[13] = 0x30;       // 14
            StartASCII[14] = 0x41;       // 15
            StartASCII[15] = 0x30;       // 16
            StartASCII[16] = 0x36;       // 17
            StartASCII[17] = 0x43;       // 18
            StartASCII[18] = 0x34;       // 19
                                         // totalBCC till hex
            var hexOutput = totalBCC.ToString("X").PadLeft(8,'0');

            // A sum of 0x1234 becomes "00001234". A negative sum formats as eight two's-complement
            // digits, so exactly eight characters always fill indexes 19 to 26.
            for (int i = 0; i < 8; i++)
            {
                StartASCII[19 + i] = (byte)hexOutput[i];
            }

          
            StartASCII[27] = 0x43;        // C

            byte[] datasend = StartASCII.Concat(ETX).ToArray();

            byte sum = 0;

            for (int x = 1; x < datasend.Length - 1; x++)
            {
                sum = (byte)(sum ^ datasend[x]);
            }

            byte[] crc = new byte[1];
            sum = 0x20;
            crc[0] = sum;

            var datasendplus = datasend.Concat(crc).ToArray();
            

            serport.Write(datasendplus, 0, datasendplus.Length);

        }

        /// <summary>
        /// Writes one data frame: start byte, two length bytes, four fixed bytes, the hex address,
        /// the data, ETX and one trailing byte. It then blocks until the device answers or the wait
        /// runs out.
        /// </summary>
        private static void SW_Write(SerialPort serport, byte[] inpArray, int iLen, ulong addr)
        {
            byte[] ETX = [0x03];

            byte[] StartASCII = new byte[7];
            StartASCII[0] = 0x02;          //1
            // The length goes out high byte first, so 524 is sent as 2 and 12.
            StartASCII[1] = (byte)(iLen / 256);    //2   
            StartASCII[2] = (byte)(iLen % 256);    //3
            StartASCII[3] = 0x3f;  //4
            StartASCII[4] = 0x3f;  //5
            StartASCII[5] = 0x53;  //6
            StartASCII[6] = 0x32;  //7

            // The address goes out as at least six hex digits, so 0x400 becomes "000400".
            string addrstr = addr.ToString("X").PadLeft(6,'0');
            byte[] addrasc = System.Text.Encoding.ASCII.GetBytes(addrstr);


            byte[] datasend = StartASCII.Concat(addrasc).Concat(inpArray).Concat(ETX).ToArray();


            byte sum = 0;

            for (int x = 1; x < datasend.Length-1; x++)
            {
                sum = (byte)(sum ^ datasend[x]);

            }

            byte[] crc = new byte[1];
            sum = 0x20;
            crc[0] = sum;

            var datasendplus = datasend.Concat(crc).ToArray();

            serport.Write(datasendplus, 0, datasendplus.Length);
            // This waits on the UI thread until the device sends at least one byte, for ten seconds
            // at most, and not at all once a reply has failed to come. Only the first byte of
            // whatever has arrived is checked.
            var wait = System.Diagnostics.Stopwatch.StartNew();
            do { Thread.Sleep(1); }  while (serport.BytesToRead == 0 && !Globals.no_reply && wait.ElapsedMilliseconds < 10000);

            if (serport.BytesToRead > 0)
            {
                byte[] indata = new byte[serport.BytesToRead];
                serport.Read(indata, 0, indata.Length);

                // Only a first byte of 33 marks failure; any other first byte counts as success.
                if (indata[0] == 33)
                {
                    Globals.fw_download_ok = false;
                }

            }
            else
            {
                // No reply also marks the whole download failed.
                Globals.fw_download_ok = false;
                Globals.no_reply = true;
            }

        }


        /// <summary>
        /// Writes the end frame, laid out like the start frame but with a different byte at index 6
        /// and the end address at indexes 13 to 18. It then waits for a reply the same way SW_Write
        /// does.
        /// </summary>
        private static void SW_Write_S9(SerialPort serport, int totalBCC)
        {

            byte[] ETX = [0x03];


            byte[] StartASCII = new byte[28];
            StartASCII[0] = 0x02;        // 1
            StartASCII[1] = 0x00;        // 2
            StartASCII[2] = 0x1b; //27;  // 3
            StartASCII[3] = 0x3f;        // 4
            StartASCII[4] = 0x3f;        // 5
            StartASCII[5] = 0x53;        // 6
            StartASCII[6] = 0x39;        // 7
            StartASCII[7] = 0x30;        // 8
            StartASCII[8] = 0x30;        // 9
            StartASCII[9] = 0x41;        // 10
            StartASCII[10] = 0x30;       // 11
            StartASCII[11] = 0x30;       // 12
            StartASCII[12] = 0x30;       // 13
            // The end address goes out as six hex digits, so 0x3E8 becomes "0003E8" and the end of
            // a full 1 MiB flash "100000".
            var addhexOutput = Globals.endadress.ToString("X").PadLeft(6, '0');
            var addhexOutasc = System.Text.Encoding.ASCII.GetBytes(addhexOutput);         // Address
            StartASCII[13] = addhexOutasc[0];       // 14
            StartASCII[14] = addhexOutasc[1];       // 15
            StartASCII[15] = addhexOutasc[2];       // 16
            StartASCII[16] = addhexOutasc[3];       // 17
            StartASCII[17] = addhexOutasc[4];       // 18
            StartASCII[18] = addhexOutasc[5];       // 19
            // totalBCC till hex
            var hexOutput = totalBCC.ToString("X").PadLeft(8,'0');

            for (int i = 0; i < 8; i++)
            {
                StartASCII[19 + i] = (byte)hexOutput[i];
            }

            byte[] datasend = StartASCII.Concat(ETX).ToArray();

            byte sum = 0;

            for (int x = 1; x < datasend.Length - 1; x++)
            {
                sum = (byte)(sum ^ datasend[x]);
            }

            byte[] crc = new byte[1];
            sum = 0x20;
            crc[0] = sum;

            var datasendplus = datasend.Concat(crc).ToArray();


            serport.Write(datasendplus, 0, datasendplus.Length);
            var wait = System.Diagnostics.Stopwatch.StartNew();
            do
            { Thread.Sleep(1); } while (serport.BytesToRead == 0 && !Globals.no_reply && wait.ElapsedMilliseconds < 10000);

            if (serport.BytesToRead > 0)
            {
                byte[] indata = new byte[serport.BytesToRead];
                serport.Read(indata, 0, indata.Length);

                if (indata[0] == 33)
                {
                    Globals.fw_download_ok = false;
                }

                // The port is closed as soon as a reply is read, so the later Close in
                // buttonFWD_Click finds it already closed.
                if (serport.IsOpen)
                {
                    serport.Close();
                }
            }
            else
            {
                // A missing reply here fails the download, but unlike SW_Write it does not set
                // no_reply.
                Globals.fw_download_ok = false;
            }

        }

        /// <summary>
        /// The file button is only ever enabled here, never disabled again.
        /// </summary>
        private void comboBoxPorts_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBoxPorts.Text != "")
            {
                buttonFileSelect.Enabled = true;
            }
        }
    }
}
