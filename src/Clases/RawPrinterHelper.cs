/*
 * Sends a string straight to a Windows printer through the winspool spooler API, using the RAW
 * data type so the bytes reach the printer as written. SendStringToPrinter encodes the text,
 * copies it to unmanaged memory, then opens the printer, starts a document and a page, and writes
 * the bytes. It then closes each level in reverse order.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace VectorPrint2024.Clases
{
    public class RawPrinterHelper
    {
        /// <summary>
        /// Sequential ANSI layout matches the structure StartDocPrinterA reads at level 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class DOCINFOA
        {
            public string pDocName;
            public string pOutputFile;
            public string pDataType;
        }

        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", CharSet = CharSet.Ansi)]
        public static extern bool OpenPrinter(string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.Drv")]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", CharSet = CharSet.Ansi)]
        public static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In] DOCINFOA di);

        [DllImport("winspool.Drv")]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv")]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv")]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv")]
        public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, int dwCount, out int dwWritten);

        public static bool SendStringToPrinter(string szPrinterName, string szString)
        {
            IntPtr hPrinter;
            int dwWritten = 0;
            bool bSuccess = false;
            // ISO-8859-1 gives one byte per character, so bytes.Length is the count WritePrinter
            // receives.
            byte[] bytes = Encoding.GetEncoding("iso-8859-1").GetBytes(szString);
            IntPtr pBytes = Marshal.AllocCoTaskMem(bytes.Length);
            Marshal.Copy(bytes, 0, pBytes, bytes.Length);
            DOCINFOA di = new DOCINFOA();
            di.pDocName = "Cajon Monedero";
            di.pDataType = "RAW";
            if (OpenPrinter(szPrinterName, out hPrinter, IntPtr.Zero))
            {
                if (StartDocPrinter(hPrinter, 1, di))
                {
                    if (StartPagePrinter(hPrinter))
                    {
                        // Only this call sets the return value; a failed open or start leaves it
                        // false, and end-call results are ignored.
                        bSuccess = WritePrinter(hPrinter, pBytes, bytes.Length, out dwWritten);
                        EndPagePrinter(hPrinter);
                    }
                    EndDocPrinter(hPrinter);
                }
                ClosePrinter(hPrinter);
            }
            // Runs whether or not OpenPrinter succeeded, so the buffer is released on each normal
            // path.
            Marshal.FreeCoTaskMem(pBytes);
            return bSuccess;
        }
    }
}
