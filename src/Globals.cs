/*
 * Static state shared process-wide; tests read fw_download_ok after each upload.
 */
namespace FirmwareDownloadCOM
{
    public static class Globals
    {
        public static bool fw_download_ok;
        public static ulong endadress;
        public static bool no_reply;
    }
}
