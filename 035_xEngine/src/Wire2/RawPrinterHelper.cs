using System.Text;

namespace xEngine.Framework
{
    /// <summary>
    /// Sends raw printer commands (e.g. ZPL for label printers) to a printer by its name,
    /// bypassing any driver. On this machine the printers are those of the stubs/Printer spool.
    /// </summary>
    public static class RawPrinterHelper
    {
        /// <summary>
        /// Sends the text as single-byte characters; false when the printer did not take the job.
        /// </summary>
        public static bool SendStringToPrinter(string szPrinterName, string szString)
        {
            byte[] bytes = Encoding.GetEncoding(28591).GetBytes(szString ?? string.Empty);
            return Printer.Spooler.Write(szPrinterName, "RAW", bytes) != null;
        }
    }
}
