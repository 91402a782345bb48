/*
 * Runs a local HTTP listener that accepts JSON print jobs and prints each one as a receipt, while
 * the form mostly stays hidden behind a tray icon. Each request body goes to responseHandler,
 * which stores the job in objDatos and its paper name in papelSize, then calls Imprimir. Imprimir
 * picks the printer and calls Print, which raises printDocument1_PrintPage. That handler reads the
 * two fields to lay out the items from top to bottom, so they must be set before Print is called.
 * Closing the window only hides it unless the shutdown button has set cierreFinal first.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;
using VectorPrint2024.Clases;
using System.Net;
using System.Linq;
using QRCoder;
using System.IO;

namespace VectorPrint2024
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Paper name from the current job. The page handler compares it against "rollo 80mm",
        /// "rollo 57mm" and "rollo 55mm" to choose the drawing width.
        /// </summary>
        private string papelSize;
        /// <summary>
        /// Current job. printDocument1_PrintPage walks its dato list, so this must be assigned
        /// before Print runs.
        /// </summary>
        private DataPrint objDatos;
        /// <summary>
        /// Set only by the shutdown button. While it is false, FormClosing cancels every close and
        /// hides the form instead.
        /// </summary>
        private bool cierreFinal = false;
        public Form1()
        {
            // ListenAsync creates and starts the listener synchronously, then returns at its first
            // await while the loop waits for a request.
            ListenAsync();
            InitializeComponent();
        }

        private void Form1_SizeChanged(object sender, EventArgs e)
        {
            Console.WriteLine("pasa");
            notifyIcon1.Text = "Hola";
            notifyIcon1.ShowBalloonTip(500);
        }

        /// <summary>
        /// Returns the HTTP status for the reply. It gives 500 if anything in parsing, printer
        /// lookup or drawing throws. Otherwise it gives 200, including when the JSON deserializes
        /// to null and nothing is printed.
        /// </summary>
        private int responseHandler(string sRespuesta)
        {
            try
            {
                consoleLog("Respuesta: " + sRespuesta);
                objDatos = new DataPrint();
                objDatos = JsonConvert.DeserializeObject<DataPrint>(sRespuesta);
                // A body of JSON null leaves objDatos null, so no printing happens and the status
                // stays 200.
                if (objDatos != null)
                {
                    Console.WriteLine(objDatos.papel);
                    // Kept in a field because the paper choice is read later inside
                    // printDocument1_PrintPage rather than passed to it.
                    papelSize = objDatos.papel;
                    Console.WriteLine("PTN / " + objDatos.papel + " " + objDatos.tipoDocumento + " " + objDatos.nombreImpresora);
                    // Print runs the page handler inline, so the HTTP reply is not sent until
                    // drawing has finished.
                    Imprimir(objDatos.nombreImpresora);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return 500;
            }
            return 200;
        }

        /// <summary>
        /// Serves requests one at a time: each pass awaits a connection, reads it, prints it and
        /// replies before awaiting the next, so a second job waits for the first. The loop has no
        /// exit, so the listener is never stopped here.
        /// </summary>
        async void ListenAsync()
        {
            Console.WriteLine("listening...");

            var listener = new HttpListener();

            listener.Prefixes.Add("http://localhost:50001/");

            listener.Start();

            while (true)
            {
                var context = await listener.GetContextAsync();

                var request = context.Request;

                string body;
                // The body is decoded with the encoding the request declares.
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                {
                    body = reader.ReadToEnd();
                }
                Console.WriteLine(body);
                int responseStatus = responseHandler(body);
                // The reply body is fixed, so only the status code tells the caller whether the
                // job printed.
                string responseString = "Hola mundo";

                var response = context.Response;
                // These headers let a browser page from any origin post here and read the reply.
                response.Headers.Add("Access-Control-Allow-Origin", "*");
                response.Headers.Add("Access-Control-Allow-Methods", "POST, GET");
                var buffer = System.Text.Encoding.UTF8.GetBytes(responseString);



                // The content length has to be set before anything is written to the output
                // stream.
                response.ContentLength64 = buffer.Length;

                response.StatusCode = responseStatus;

                response.OutputStream.Write(buffer, 0, buffer.Length);
                response.Close();
            }
        }

        /// <summary>
        /// Chooses the printer. An empty name means the system default. Any other name is matched
        /// case-insensitively against installed printers, so "caja 1" selects an installed "CAJA
        /// 1", and a name with no match falls back to the default.
        /// </summary>
        private void Imprimir(string nombreImpresora)
        {
            // A null name throws here, and the request ends with status 500.
            if (nombreImpresora.Equals(""))
            {
                nombreImpresora = getDefaultPrinter();
            }
            else
            {
                string impresora = existPrinter(nombreImpresora);
                if (!impresora.Equals(""))
                {
                    nombreImpresora = impresora;
                }
                else
                {
                    nombreImpresora = getDefaultPrinter();
                }
            }

            // Must come after the lookups, because getDefaultPrinter and existPrinter overwrite
            // PrinterName while scanning.
            printDocument1.PrinterSettings.PrinterName = nombreImpresora;
            // PaperSize takes hundredths of an inch, so this is 3 inches wide and 1400 inches
            // long: one long page for a roll. "Legal" is only the label passed in.
            printDocument1.DefaultPageSettings.PaperSize = new PaperSize("Legal", 300, 140000);
            Console.WriteLine(printDocument1.DefaultPageSettings.PaperSize.ToString());
            printDocument1.Print();
            notifyIcon1.Text = "Impresion enviada a " + nombreImpresora;
            notifyIcon1.ShowBalloonTip(500);
        }

        /// <summary>
        /// Draws the whole job on a single page, since HasMorePages is never set. It walks
        /// objDatos.dato in order with yPos as the running vertical offset. "size" and "blond"
        /// items only change the font; drawing items advance yPos.
        /// </summary>
        private void printDocument1_PrintPage(object sender, PrintPageEventArgs e)
        {
            int yPos = 0;
            Font font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);

            StringFormat strFormatCenter = new StringFormat();
            StringFormat strFormatLeft = new StringFormat();
            int ancho = 0;
            Console.WriteLine(papelSize);
            // ancho is the width every item is fitted to. Any paper name not listed, including
            // null, falls back to 210.
            if (papelSize == "rollo 80mm")
            {
                ancho = 305;
            }
            else if (papelSize == "rollo 57mm")
            {
                ancho = 217;
            }
            else if (papelSize == "rollo 55mm")
            {
                ancho = 210;
            }
            else
            {
                ancho = 210;
            }
            // Used for text-center lines and the non-numeric middle column; strFormatLeft keeps
            // default settings.
            strFormatCenter.LineAlignment = StringAlignment.Center;
            strFormatCenter.Alignment = StringAlignment.Center;
            strFormatCenter.FormatFlags = StringFormatFlags.NoClip;
            SizeF recString;

            foreach (Dato item in objDatos.dato)
            {
                // Types are compared case-sensitively, and unrecognised types are skipped without
                // using any space.
                if (item.type.Equals("size"))
                {
                    // Builds a fresh regular font, so a previous bold setting is lost; set "blond"
                    // after "size". A value that is not an integer throws, giving status 500.
                    font = new Font(FontFamily.GenericSansSerif, int.Parse(item.value));
                }
                else if (item.type.Equals("blond"))
                {
                    if (item.value.Equals("1"))
                    {
                        // Built from the current font, so the size is kept.
                        font = new Font(font, FontStyle.Bold);
                    }
                    else
                    {
                        font = new Font(font, FontStyle.Regular);
                    }
                }
                else if (item.type.Equals("CAJON"))
                {
                    // Sent while the page is still being drawn, so the drawer opens before the
                    // receipt comes out.
                    AbrirCajonMonedero();
                }
                else if (item.type.Equals("LOGO"))
                {
                    // The logo is read from the application folder; if it is absent, the item is
                    // skipped with no gap.
                    if (File.Exists(Application.StartupPath + "/logo.bmp"))
                    {
                        Image image = Image.FromFile(Application.StartupPath + "/logo.bmp");
                        // Scaled to the full width while keeping the aspect ratio. A 600x200 logo
                        // at ancho 305 gives 200*305/600 = 101 after integer division. The gap
                        // after it is 1.5 font sizes truncated, so size 8 adds 12.
                        int height = image.Height * ancho / image.Width;
                        e.Graphics.DrawImage(image, 0, yPos, ancho, height);
                        image.Dispose();
                        yPos += height + ((int)(font.Size + font.Size / 2f));
                    }
                }
                else if (item.type.Equals("QR"))
                {
                    // The QR bitmap is square, so its height equals ancho; for example 217 wide
                    // gives 217 tall.
                    Image image = GenerateQRCode(item.value);
                    int height = image.Height * ancho / image.Width;
                    e.Graphics.DrawImage(image, 0, yPos, ancho, height);
                    image.Dispose();
                    yPos += height + ((int)(font.Size + font.Size / 2f));
                    Console.WriteLine("Y = "+ yPos.ToString()+ " height = " + height.ToString()+ " width = " + ancho.ToString());
                }
                else if (item.type.Equals("text-center") || item.type.Equals("text"))
                {
                    // recString is only used for logging.
                    recString = e.Graphics.MeasureString(item.value, font);

                    string linea = "";
                    // Greedy word wrap. Empty pieces from repeated spaces are dropped. Words are
                    // added to linea until the next one would exceed ancho, and then the line is
                    // drawn. Each word is prefixed with a space, so lines start with one. A single
                    // word wider than ancho still gets its own line, because a flush needs a
                    // non-empty line.
                    string[] texto = item.value.Split(' ');
                    List<string> palabras =  new List<string>();
                    foreach (var word in texto)
                    {
                        if (!word.Trim().Equals("") ) {
                            palabras.Add(word);
                        }
                    }
                    palabras.ForEach((palabra) =>
                    {
                        Console.WriteLine("ancho = "+ recString.Width.ToString()+ " "+ item.value);
                        if (e.Graphics.MeasureString(linea + " " + palabra, font).Width> ancho && !linea.Trim().Equals(""))
                        {
                            if (item.type.Equals("text-center"))
                            {
                                // The rectangle is only font.Size+2 tall; NoClip lets glyphs that
                                // are taller than that still draw fully.
                                e.Graphics.DrawString(linea, font, Brushes.Black, new Rectangle(0, yPos, ancho, (int)(font.Size + 2)), strFormatCenter);
                            }
                            else
                            {
                                e.Graphics.DrawString(linea, font, Brushes.Black, 0, yPos, strFormatLeft);
                            }
                            // The line advance is 1.5 times the font size, truncated: size 9 gives
                            // 13.
                            yPos += (int)(font.Size + font.Size / 2f);
                            linea = "";
                            
                        }
                        linea += " " + palabra;
                    });
                    // Draws whatever partial line is left after the last word.
                    if (!linea.Trim().Equals(""))
                    {
                        if (item.type.Equals("text-center"))
                        {
                            e.Graphics.DrawString(linea, font, Brushes.Black, new Rectangle(0, yPos, ancho, (int)font.Size + 2), strFormatCenter);
                        }
                        else
                        {
                            e.Graphics.DrawString(linea, font, Brushes.Black, 0, yPos, strFormatLeft);
                        }
                        yPos += (int)(font.Size + font.Size / 2f);
                    }
                }
                else if (item.type.Equals("text-col"))
                {
                    // Tab-separated columns. ancho_letra is a rough character width of half the
                    // font size: at size 8 it is 4, which makes startX 20.
                    string[] texto = item.value.Split('\t');
                    int ancho_letra = (int)font.Size / 2;
                    int startX = ancho_letra * 5;
                    int anchomax = 0;
                    int maxCharactersPerRow = ancho / ancho_letra;
                    string arreglo = "";
                    if (texto.Length == 3)
                    {
                        // Space left for the middle column between startX and the right-aligned
                        // third column. With ancho 305 and a third column 40 wide, that gives
                        // 305-40-20 = 245.
                        anchomax = ancho - ((int)e.Graphics.MeasureString(texto[2], font).Width) - startX;
                        e.Graphics.DrawString(texto[0], font, Brushes.Black, 0, yPos, new StringFormat());
                        e.Graphics.DrawString(texto[2], font, Brushes.Black, ancho - e.Graphics.MeasureString(texto[2], font).Width, yPos, new StringFormat());


                        // A numeric first column, such as a quantity, makes the middle text wrap
                        // left-aligned at startX, with extra lines pushing yPos down. All returns
                        // true for an empty string, so an empty first column also takes this
                        // branch.
                        if (texto[0].All(char.IsNumber))
                        {

                            if (e.Graphics.MeasureString(texto[1], font).Width > anchomax)
                            {
                                string[] palabras = texto[1].Split(' ');
                                foreach (var word in palabras)
                                {

                                    if (e.Graphics.MeasureString(arreglo + " " + word, font).Width > anchomax && !arreglo.Trim().Equals(""))
                                    {

                                        e.Graphics.DrawString(arreglo, font, Brushes.Black, startX, yPos, strFormatLeft);
                                        yPos += (int)(font.Size + font.Size / 2f);
                                        arreglo = "";
                                    }
                                    arreglo += " " + word;
                                }
                                // The final partial line shares the single row advance made after
                                // the column branches.
                                e.Graphics.DrawString(arreglo, font, Brushes.Black, startX, yPos, strFormatLeft);
                            }
                            else
                            {
                                e.Graphics.DrawString(texto[1], font, Brushes.Black, startX, yPos, new StringFormat());
                            }
                        }
                        else
                        {
                            
                            // A non-numeric first column gets the middle text centred on one row.
                            // The row starts four letter-widths past startX and is anchomax wide,
                            // with no wrapping.
                            e.Graphics.DrawString(texto[1], font, Brushes.Black, new Rectangle(startX + (ancho_letra * 4), yPos + 2, anchomax, (int)font.Size + 2), strFormatCenter);
                            
                        }
                    }
                    else
                    {
                        // With one, two or more than three columns, the first is drawn left and
                        // the second right-aligned to ancho; any later columns are not drawn.
                        e.Graphics.DrawString(texto[0], font, Brushes.Black, 0, yPos, new StringFormat());
                        if (texto.Length > 1)
                        {
                            e.Graphics.DrawString(texto[1], font, Brushes.Black, ancho - e.Graphics.MeasureString(texto[1], font).Width, yPos, new StringFormat());
                        }
                    }
                    yPos += (int)(font.Size + font.Size / 2f);
                }
            }
        }

        /// <summary>
        /// Sends the command string through RawPrinterHelper to the printer Imprimir already put in
        /// PrinterSettings, so it depends on Imprimir having run first.
        /// </summary>
        public void AbrirCajonMonedero()
        {
            string strNombreImpresora = printDocument1.PrinterSettings.PrinterName;

            char char27 = (char)27;

            string OPEN_DRAWER = char27 + "p" + "\0" + "%" + "ú";

            RawPrinterHelper.SendStringToPrinter(strNombreImpresora, OPEN_DRAWER);


        }


        /// <summary>
        /// Finds the default printer by assigning each installed name to PrinterSettings and
        /// checking IsDefaultPrinter. It leaves PrinterName set to the last name tried and returns
        /// an empty string if none is the default.
        /// </summary>
        public string getDefaultPrinter()
        {
            foreach (string NombreImpresora in PrinterSettings.InstalledPrinters)
            {
                printDocument1.PrinterSettings.PrinterName = NombreImpresora;
                if (printDocument1.PrinterSettings.IsDefaultPrinter)
                {
                    return NombreImpresora;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the installed spelling of a case-insensitive exact match, or an empty string.
        /// Like getDefaultPrinter, it changes PrinterName while it scans.
        /// </summary>
        public string existPrinter(string nombreImpresora)
        {
            foreach (string NombreImpresora in PrinterSettings.InstalledPrinters)
            {
                printDocument1.PrinterSettings.PrinterName = NombreImpresora;
                if (nombreImpresora.ToUpper().Equals(NombreImpresora.ToUpper()))
                {
                    return NombreImpresora;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Low error correction with 20 pixels per module. The image goes through qr.png in the
        /// application folder. Copying it into a new Bitmap inside the using block releases the
        /// file lock that Image.FromFile holds, so the next job can overwrite the file.
        /// </summary>
        public Image GenerateQRCode(string code)
        {
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(code, QRCodeGenerator.ECCLevel.L);
            QRCode qrCode = new QRCode(qrCodeData);
            Bitmap bitMap = qrCode.GetGraphic(20);
            bitMap.Save(Application.StartupPath + "/qr.png", System.Drawing.Imaging.ImageFormat.Bmp);
            bitMap.Dispose();
            using (Image imagenArchivo = Image.FromFile(Application.StartupPath + "/qr.png"))
            {
                return new Bitmap(imagenArchivo);
            }
        }

        /// <summary>
        /// Replaces the text instead of appending, so only the latest request body is shown.
        /// </summary>
        public void consoleLog(string texto)
        {
            txtLog.Text = texto;
        }

        public void notificacionInicio()
        {
            notifyIcon1.BalloonTipText = "Servidor de impresion Activo";
            notifyIcon1.Visible = true;
            notifyIcon1.ShowBalloonTip(500);
        }

        /// <summary>
        /// Brings the hidden window back from the tray and restores it if it is minimized.
        /// </summary>
        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Show();
            if (this.WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }
        }

        /// <summary>
        /// Hides the form to the tray while the listener keeps serving requests.
        /// </summary>
        private void ocultaForm()
        {
            WindowState = FormWindowState.Minimized;
            Hide();
            notifyIcon1.BalloonTipText = "El servidor de impresion se sigue ejecutando";
            notifyIcon1.Visible = true;
            notifyIcon1.ShowBalloonTip(500);
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        /// <summary>
        /// Every close, including the window's close button, is cancelled and turned into hiding
        /// until cierreFinal is set.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!cierreFinal)
            {
                e.Cancel = true;
                ocultaForm();
            }
        }

        /// <summary>
        /// Once first shown, the form goes straight to the tray and shows the startup balloon.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
            Hide();
            notificacionInicio();
        }

        private void Form1_ResizeEnd(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// cierreFinal must be set before Application.Exit; otherwise FormClosing would cancel the
        /// exit and the process would keep running.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Console.WriteLine("Entra....");
            cierreFinal = true;
            Application.Exit();
        }
    }
}
