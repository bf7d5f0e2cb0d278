/*
 * Runs a console service that repeatedly polls a web API for kitchen order tickets (KOTs), bills
 * and free-form thermal content, and prints them on installed Windows printers through
 * System.Drawing.Printing. Main first loads the settings file beside the executable, or builds one
 * from console prompts. It then shows configuration and printers and enters StartLongPolling,
 * which loops without end. Each successful answer passes through ProcessResponse into PrintKOT,
 * PrintBill and PrintContent, in that order. Each print job's PrintPage handler redraws from line
 * zero on every page and skips line numbers already recorded in a static lookup dictionary, so
 * that dictionary is replaced before every Print call. All logging goes to the console and to a
 * per-day log file next to the executable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using static PrintKOT.Enums;

namespace PrintKOT
{
    /// <summary>
    /// All state is static because the PrintPage callbacks, the polling loop and the logging
    /// helpers share it within one process.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Starts as the process start time in ticks and is sent as the last segment of each poll
        /// URL. ProcessResponse replaces it with the server's TimeStamp after every successful
        /// answer.
        /// </summary>
        private static long lastPollingTimeStamp = DateTime.Now.Ticks;

        /// <summary>
        /// Counts consecutive failures for the retry back-off in StartLongPolling. Each failed poll
        /// waits 5 seconds times this count, so the third failure in a row waits 15 seconds.
        /// ProcessResponse resets it to 0 on a successful answer and also increments it when an
        /// answer cannot be handled.
        /// </summary>
        private static int errorCount = 0;

        private static Dictionary<int, bool> KOT_LINE_NUMBER_PRINTED_LOOKUP = new Dictionary<int, bool>();

        /// <summary>
        /// Same page-resume bookkeeping for bills, shared by PrintBillToPaper and
        /// PrintTextOnPaperForBill and replaced by PrintBill before each bill.
        /// </summary>
        private static Dictionary<int, bool> BILL_LINE_NUMBER_PRINTED_LOOKUP = new Dictionary<int, bool>();

        /// <summary>
        /// Same page-resume bookkeeping for thermal content, replaced by PrintContent before each
        /// document.
        /// </summary>
        private static Dictionary<int, bool> THERMAL_CONTENT_LINE_NUMBER_PRINTED_LOOKUP = new Dictionary<int, bool>();

        /// <summary>
        /// Filled once at startup by PopulateInstalledPrintersList, listed on the console, and sent
        /// with every poll as a comma-separated header.
        /// </summary>
        private static readonly List<string> INSTALLED_PRINTERS = new List<string>();

        private const string SeparatorLine = "*************************************";

        /// <summary>
        /// Shared configuration, filled either from the settings file or from console input in
        /// Main. The polling, confirmation and logo/QR drawing code read it afterwards.
        /// </summary>
        private static RuntimeInformation runTimeInformation;

        /// <summary>
        /// Win32 flag that makes DeleteMenu treat its position argument as a command identifier
        /// rather than a menu index.
        /// </summary>
        private const int MF_BYCOMMAND = 0;

        /// <summary>
        /// Win32 system command identifier of the window menu's Close item. Removing it by command
        /// disables the console window's close button.
        /// </summary>
        public const int SC_CLOSE = 0xF060;

        /// <summary>
        /// Win32 imports used only at startup to remove Close from the console window's system
        /// menu.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int DeleteMenu(IntPtr hMenu, int nPosition, int wFlags);
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        private static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Startup runs in this order: lock the console close button, then obtain configuration
        /// from the settings file if present or from prompts that write one. Only when that
        /// succeeds does it print diagnostics, prune one old log, list printers, install the crash
        /// handler and hand control to the polling loop. An exception in the prompt branch is
        /// logged and leaves the program waiting for 'q' instead of polling.
        /// </summary>
        static void Main(string[] args)
        {
            var handle = GetConsoleWindow();

            // Disable the Close function on console
            IntPtr sysMenu = GetSystemMenu(handle, false);
            // Passing false to GetSystemMenu returns the live window menu instead of restoring the
            // default one. With MF_BYCOMMAND, SC_CLOSE finds the Close item wherever it sits in
            // that menu.
            DeleteMenu(sysMenu, SC_CLOSE, MF_BYCOMMAND);

            Console.Title = "QuadaTra POS Printing Software";
            // Must exist before either configuration branch runs, because both write into it.
            runTimeInformation = new RuntimeInformation();
            Console.WriteLine("QuadaTra Config Detail");
            Console.WriteLine();

            // Only the prompt branch's catch sets this flag. The settings-file branch has no
            // catch, so an exception while reading the file propagates out of Main.
            var isSomeErrorEncountered = false;

            if (IsSettingFileCreated())
            {
                Console.WriteLine("Setting file found in the system. We will get the detail from the setting file");
                PopulateRunTimeInformation(runTimeInformation);
            }
            else
            {
                // Everything entered is checked inside this try. Any failure, such as a
                // non-numeric id, a missing or non-jpg/png image, or a copy error, skips writing
                // the settings file, so the next start prompts again.
                try
                {
                    Console.WriteLine("Enter Restaurant Id");
                    var restaurantIdStr = Console.ReadLine();

                    Console.WriteLine("Enter Restaurant Name");
                    var restaurantName = Console.ReadLine();

                    Console.WriteLine("Enter Logo Path jpg/png File (Optional)");
                    var logoPath = Console.ReadLine();

                    Console.WriteLine("Enter QR Code Path jpg/png File (Optional)");
                    var qrCodePath = Console.ReadLine();


                    // int.Parse throws FormatException for text like "12a" and OverflowException
                    // beyond the Int32 range. A null from ReadLine at end of input makes Trim
                    // throw. All of these land in the catch below.
                    var restaurantId = int.Parse(restaurantIdStr.Trim());
                    var restName = restaurantName.Trim();
                    var logoFileName = string.Empty;
                    var qrCodeFileName = string.Empty;

                    // An empty answer skips the logo. The extension test ignores case, so ".PNG"
                    // passes, but ".jpeg" is rejected. Only the file name is checked, not its
                    // content.
                    if (!string.IsNullOrEmpty(logoPath))
                    {
                        if (File.Exists(logoPath))
                        {
                            var logoFileInfo = new FileInfo(logoPath);

                            if (string.Compare(logoFileInfo.Extension, ".jpg", StringComparison.OrdinalIgnoreCase) == 0 ||
                                    string.Compare(logoFileInfo.Extension, ".png", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // The GUID makes each copy name unique, for example "Logo_" + guid
                                // + ".png", and keeps the original extension. This matters because
                                // File.Copy without the overwrite flag throws when the target
                                // already exists.
                                logoFileName = string.Format("Logo_{0}{1}", Guid.NewGuid(), logoFileInfo.Extension);

                                runTimeInformation.LogoFileName = logoFileName;

                                File.Copy(logoPath, runTimeInformation.LogoPath);
                            }
                            else
                            {
                                throw new ApplicationException("Entered Path file " + logoPath + " of the Logo is need to be jpg or png file");
                            }
                        }
                        else
                        {
                            throw new ApplicationException("Entered Path file " + logoPath + " of the Logo is not valid");
                        }
                    }

                    // The QR code follows the same rules as the logo. If the logo was already
                    // copied and this check throws, the copied logo stays on disk but no settings
                    // file is written.
                    if (!string.IsNullOrEmpty(qrCodePath))
                    {
                        if (File.Exists(qrCodePath))
                        {
                            var qrCodeFileInfo = new FileInfo(qrCodePath);

                            if (string.Compare(qrCodeFileInfo.Extension, ".jpg", StringComparison.OrdinalIgnoreCase) == 0 ||
                                    string.Compare(qrCodeFileInfo.Extension, ".png", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                qrCodeFileName = string.Format("QRCode_{0}{1}", Guid.NewGuid(), qrCodeFileInfo.Extension);

                                runTimeInformation.QRCodeFileName = qrCodeFileName;

                                File.Copy(qrCodePath, runTimeInformation.QRCodePath);
                            }
                            else
                            {
                                throw new ApplicationException("Entered Path file " + qrCodePath + " of the QR code is need to be jpg or png file");
                            }
                        }
                        else
                        {
                            throw new ApplicationException("Entered Path file " + qrCodePath + " of the QR Code is not valid");
                        }
                    }

                    // Runs only after both images passed their checks. Absent images are written
                    // as empty strings, so the file always has four lines.
                    CreateSettingFile(restaurantId, restName, (string.IsNullOrEmpty(logoPath) ? string.Empty : logoFileName),
                                            (string.IsNullOrWhiteSpace(qrCodePath) ? string.Empty : qrCodeFileName));
                    // Only id and name are stored here; the image names were stored above. Values
                    // shown below, such as host URL and version, are not set in this method.
                    runTimeInformation.RestaurantId = restaurantId.ToString();
                    runTimeInformation.RestaurantName = restName;
                }
                catch (Exception ex)
                {
                    Console.WriteLine();
                    Console.WriteLine("Error encountered while adding the setting detail");
                    Console.WriteLine();

                    LogError(ex.Message, ex);

                    Console.WriteLine();

                    isSomeErrorEncountered = true;
                }

            }

            if (!isSomeErrorEncountered)
            {

                Console.WriteLine("Restaurant Id : " + runTimeInformation.RestaurantId);
                Console.WriteLine("Restaurant Name : " + runTimeInformation.RestaurantName);
                Console.WriteLine("Api End Point : " + runTimeInformation.HostURL);
                Console.WriteLine("Version : " + runTimeInformation.Version);
                Console.WriteLine("Logo Path : " + runTimeInformation.LogoFileName);
                Console.WriteLine("Long Polling Enabled : " + runTimeInformation.IsLongPollingEnabled.ToString());
                Console.WriteLine("Computer IP Address : " + GetLocalIPAddress());
                // Shows the folder of today's log file, which GetLogFilePath places beside the
                // executable.
                var logFileInfo = new FileInfo(GetCurrentLogFile());
                Console.WriteLine("Log File Path : " + logFileInfo.DirectoryName);


                // Runs once per start, so only the log named for exactly two days before the start
                // date is removed.
                DeleteOldFile();

                Console.WriteLine();

                PopulateInstalledPrintersList();

                Console.WriteLine("All Installed Printers On This Computer");
                Console.WriteLine(SeparatorLine);
                foreach (var printer in INSTALLED_PRINTERS)
                {
                    Console.WriteLine(printer);
                }
                Console.WriteLine(SeparatorLine);
                Console.WriteLine();

                LogInfo("---------PRINTING SERVICE IS STARTING---------");

                LogDebug(string.Format("Partner Name : {0}({1}) , Service Version : {2}. OS Version: {3}. Number of Processor: {4}",
                                            runTimeInformation.RestaurantName,
                                            runTimeInformation.RestaurantId,
                                            runTimeInformation.Version,
                                            Environment.OSVersion.VersionString,
                                            Environment.ProcessorCount
                                            ));

                // Registered only after setup, so earlier crashes do not go through the handler.
                // From here on, an unhandled exception is logged and ends the process.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                // Does not return, because StartLongPolling loops without end and handles its own
                // errors.
                StartLongPolling(lastPollingTimeStamp);

            }

            Console.WriteLine("Press 'q' to quit the QuadaTra print application.");

            // Console.Read blocks and returns one character at a time. Other characters, including
            // those from the Enter key, are read and ignored until a 'q' arrives.
            while(Console.Read() != 'q')
            {

            }
        }

        /// <summary>
        /// Last-chance handler: writes the error to console and log, asks the operator to restart,
        /// and exits with code 1. If ExceptionObject is not an Exception, the as-cast yields null
        /// and LogError logs only the text.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogError("We have encountered some unknown error", (e.ExceptionObject) as Exception);
            Console.WriteLine("Restart the Application");
            Environment.Exit(1);
        }

        /// <summary>
        /// Prints each KOT as its own PrintDocument on the printer named in that KOT. Item text is
        /// laid out into whatToPrint once, before printing, and every page pass reuses it. A
        /// failure on one KOT is logged and the loop moves on to the next; nothing is reported back
        /// to the server for KOTs.
        /// </summary>
        private static void PrintKOT(List<KOT> printableKOT)
        {
            foreach (var KOT in printableKOT)
            {
                try
                {
                    var pd = new PrintDocument();
                    var ps = new PrinterSettings();
                    // Setting PrinterName selects that printer. An unknown name makes Print throw,
                    // which the catch below logs.
                    ps.PrinterName = KOT.PrinterName;

                    var whatToPrint = new List<string>();

                    var paddingForIndicator = 4;
                    // Four columns are reserved for the quantity. At 32 characters per line the
                    // name gets 28 columns, followed by a space and the quantity.
                    var charAllowed = KOT.CharPerLine - paddingForIndicator;

                    foreach (var item in KOT.Items)
                    {

                        // An item key holds up to three '|'-separated parts: name, comma-separated
                        // add-ons, and a note. For example "Dosa|Chutney,Ghee|Less spicy" yields
                        // the lines "Dosa", " +Chutney", " +Ghee" and " *Less spicy". Only the
                        // name line carries the quantity from item.Value.
                        var splittedItemKeys = item.Key.Split('|');

                        var itemNameToBePrintedLocal = new List<KeyValuePair<string, string>>();

                        if (splittedItemKeys.Length > 0)
                        {
                            itemNameToBePrintedLocal.Add(new KeyValuePair<string, string>(splittedItemKeys[0], item.Value));
                        }
                        if (splittedItemKeys.Length > 1)
                        {
                            if (!string.IsNullOrEmpty(splittedItemKeys[1]))
                            {
                                var addOns = splittedItemKeys[1].Split(',');
                                foreach (var addOn in addOns)
                                {
                                    // Add-ons carry a single space as their value, so their first
                                    // line still ends with the separator and a blank quantity.
                                    itemNameToBePrintedLocal.Add(new KeyValuePair<string, string>(string.Format(" +{0}", addOn), " "));
                                }
                            }
                        }

                        if (splittedItemKeys.Length > 2 && !string.IsNullOrEmpty(splittedItemKeys[2]))
                        {
                            itemNameToBePrintedLocal.Add(new KeyValuePair<string, string>(string.Format(" *{0}", splittedItemKeys[2]), string.Empty));
                        }

                        foreach (var keyValuePair in itemNameToBePrintedLocal)
                        {
                            try
                            {

                                var lineNumber = 0;
                                // NiceWrappedText breaks lines at spaces. It throws when a single
                                // word is wider than the column, and the catch below then cuts the
                                // text into fixed-width pieces instead.
                                var wrappedTextLines = NiceWrappedText(keyValuePair.Key, charAllowed);

                                foreach (var lineText in wrappedTextLines)
                                {
                                    if (lineNumber == 0)
                                    {
                                        whatToPrint.Add(string.Format("{0} {1}", lineText.PadRight(charAllowed), keyValuePair.Value));
                                    }
                                    else
                                    {
                                        whatToPrint.Add(lineText.PadRight(charAllowed));
                                    }

                                    lineNumber++;
                                }
                            }
                            catch (Exception exception)
                            {
                                LogError(exception.Message, exception);

                                // The fallback cuts ceil(length / width) pieces. A 60-character
                                // name at width 28 gives lines of 28, 28 and 4 characters, with
                                // the quantity only on the first.
                                var noOfLines = (int)Math.Ceiling(((keyValuePair.Key).Length) / (double)charAllowed);

                                for (int i = 0; i < noOfLines; i++)
                                {
                                    int charLengthToPrint = Math.Min(charAllowed, keyValuePair.Key.Length - charAllowed * i);

                                    if (i == 0)
                                    {
                                        whatToPrint.Add(string.Format("{0} {1}", keyValuePair.Key.Substring((i * charAllowed), charLengthToPrint).PadRight(charAllowed), keyValuePair.Value));
                                    }
                                    else
                                    {
                                        whatToPrint.Add(keyValuePair.Key.Substring((i * charAllowed), charLengthToPrint).PadRight(charAllowed));
                                    }


                                }
                            }
                        }

                        // An empty entry marks the end of an item. PrintKOTToPaper turns it into a
                        // vertical gap of GapInBetween instead of a numbered line.
                        whatToPrint.Add(string.Empty);
                    }

                    pd.PrinterSettings = ps;

                    // Margins are in hundredths of an inch: no side margins, and 0.1 inch at top
                    // and bottom. MarginBounds.Height, which NextPage compares against, depends on
                    // these values.
                    pd.DefaultPageSettings.Margins = new Margins(0, 0, 10, 10);

                    // The reset must come before Print. A lookup left over from the previous KOT
                    // would mark lines of this one as already printed.
                    KOT_LINE_NUMBER_PRINTED_LOOKUP = new Dictionary<int, bool>();

                    // The handler captures this KOT and its prepared lines. Print raises PrintPage
                    // again for each page until the handler leaves HasMorePages false.
                    pd.PrintPage += (object s, PrintPageEventArgs arg) => PrintKOTToPaper(KOT, whatToPrint, arg);
                    pd.Print();

                }
                catch (Exception ex)
                {
                    LogError("Failed to print KOT at the printer " + KOT.PrinterName + " with the error ==> " + ex.Message, ex);
                }
            }
        }

        private static void PrintKOTToPaper(KOT KOTData, List<string> whatToPrint, PrintPageEventArgs ev)
        {
            var lineNumberInPaper = 0;

            // Runs on every page pass, so a multi-page KOT is logged once per page.
            LogInfo(string.Format("Printing KOT for order Id {0} and set id {1} to the printer {2}. Total Items {3}. Date and Time {4}",
                                        KOTData.OrderId,
                                        KOTData.SetId,
                                        KOTData.PrinterName,
                                        KOTData.Items.Count,
                                        KOTData.DisplayTimeStamp)
                                        );

            if (!string.IsNullOrEmpty(KOTData.TableNumber))
            {
                LogInfo("KOT For Table Number " + KOTData.TableNumber + " to the printer " + KOTData.PrinterName);
            }

            SolidBrush drawBrush = new SolidBrush(Color.Black);

            var x = 5;
            var y = KOTData.TopPadding;
            var graphics = ev.Graphics;

            var headerFont = new Font(KOTData.FontName, KOTData.FontSize, FontStyle.Bold);
            var headerFontHeight = (int)headerFont.GetHeight();

            // The emphasised font is one point larger and is used for the heading, table/source
            // lines, column header, rules and item lines. The remaining header lines use
            // headerFont.
            var KOTFont = new Font(KOTData.FontName, KOTData.FontSize + 1, FontStyle.Bold);
            var KOTFontHeight = (int)KOTFont.GetHeight();

            var textToPrint = string.Empty;

            var headingText = " ORDER KOT ";
            if (KOTData.Type == KOTType.Cancel)
            {
                headingText = " CANCEL KOT ";
            }

            // Cancelled KOTs get a banner filled with 'x', the others with '-'. For example, "
            // ORDER KOT " (11 characters) centred in 32 columns gets 10 dashes, the text, then 11
            // dashes.
            textToPrint = GetTextInMiddle(headingText, (KOTData.Type == KOTType.Cancel) ? 'x' : '-', KOTData.CharPerLine);

            if (!KOTData.HideKOTType)
            {
                // Every line below follows this pattern: the line number is recorded right after
                // drawing and before the page check. The line that crossed the bottom is therefore
                // not drawn again on the next page.
                if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                {
                    ev.Graphics.DrawString(textToPrint, KOTFont, drawBrush, x, y, new StringFormat());
                    KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                    y = y + KOTFontHeight + 5;
                    if (NextPage(ev, y))
                    {
                        ev.HasMorePages = true;
                        return;
                    }
                }
                // Incremented whether or not the line was drawn on this pass, so numbering stays
                // identical across passes. Sections hidden by a flag take no number at all.
                lineNumberInPaper++;
            }

            if (!string.IsNullOrEmpty(KOTData.RName))
            {
                if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                {
                    textToPrint = GetTextInMiddle(KOTData.RName, ' ', KOTData.CharPerLine);
                    ev.Graphics.DrawString(textToPrint, headerFont, drawBrush, x, y, new StringFormat());
                    KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                    y = y + headerFontHeight + 10;
                    if (NextPage(ev, y))
                    {
                        ev.HasMorePages = true;
                        return;
                    }
                }
                lineNumberInPaper++;
            }

            if (!KOTData.HideOrderId)
            {

                if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                {
                    textToPrint = GetTextInMiddle("Order Id: " + KOTData.OrderId, ' ', KOTData.CharPerLine);
                    ev.Graphics.DrawString(textToPrint, headerFont, drawBrush, x, y, new StringFormat());
                    KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                    y = y + headerFontHeight + 5;
                    if (NextPage(ev, y))
                    {
                        ev.HasMorePages = true;
                        return;
                    }
                }
                lineNumberInPaper++;
            }


            if (!KOTData.HideDisplayTimeStamp)
            {
                if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                {
                    textToPrint = "Date: " + KOTData.DisplayTimeStamp;
                    ev.Graphics.DrawString(textToPrint, headerFont, drawBrush, x, y, new StringFormat());
                    KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                    // The gap after the date is 10 when Server is empty and no staff line follows,
                    // otherwise 5. The staff line's gap likewise depends on whether a PAX line
                    // follows.
                    y = y + headerFontHeight + (string.IsNullOrEmpty(KOTData.Server) ? 10 : 5);
                    if (NextPage(ev, y))
                    {
                        ev.HasMorePages = true;
                        return;
                    }
                }
                lineNumberInPaper++;
            }

            if (!KOTData.HideServer)
            {
                if (!string.IsNullOrEmpty(KOTData.Server))
                {
                    if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                    {
                        textToPrint = "Staff: " + KOTData.Server;
                        ev.Graphics.DrawString(textToPrint, headerFont, drawBrush, x, y, new StringFormat());
                        KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                        y = y + headerFontHeight + ((KOTData.PAX > 0) ? 5 : 10);
                        if (NextPage(ev, y))
                        {
                            ev.HasMorePages = true;
                            return;
                        }
                    }
                    lineNumberInPaper++;
                }
            }

            if (!KOTData.HidePAX)
            {
                if (KOTData.PAX > 0)
                {
                    if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                    {
                        textToPrint = "PAX: " + KOTData.PAX;
                        ev.Graphics.DrawString(textToPrint, headerFont, drawBrush, x, y, new StringFormat());
                        KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                        y = y + headerFontHeight + 5;
                        if (NextPage(ev, y))
                        {
                            ev.HasMorePages = true;
                            return;
                        }
                    }
                    lineNumberInPaper++;
                }
            }

            // SetIdPosition 1 prints the set id at the top, values of 2 or more at the bottom, and
            // 3 at both. OrderSourcePosition uses the same scheme. A value of 0 prints it nowhere.
            if (KOTData.SetIdPosition == 1 || KOTData.SetIdPosition == 3)
            {

                textToPrint = "Set Id : " + KOTData.SetId;

                if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                {
                    ev.Graphics.DrawString(textToPrint, headerFont, drawBrush, x, y, new StringFormat());
                    KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                    y = y + headerFontHeight + 5;
                    if (NextPage(ev, y))
                    {
                        ev.HasMorePages = true;
                        return;
                    }
                }
                lineNumberInPaper++;
            }

            if (KOTData.OrderSourcePosition == 1 || KOTData.OrderSourcePosition == 3)
            {

                // Dine-in orders show the table number and online orders show the Source text,
                // centred in the emphasised font.
                if (!KOTData.IsOnlineOrder)
                {
                    textToPrint = GetTextInMiddle("TABLE: " + KOTData.TableNumber, ' ', KOTData.CharPerLine);
                }
                else
                {
                    textToPrint = GetTextInMiddle(string.Format("{0}", KOTData.Source), ' ', KOTData.CharPerLine);
                }

                if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                {
                    ev.Graphics.DrawString(textToPrint, KOTFont, drawBrush, x, y, new StringFormat());
                    KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                    y = y + KOTFontHeight + 10;
                    if (NextPage(ev, y))
                    {
                        ev.HasMorePages = true;
                        return;
                    }
                }
                lineNumberInPaper++;
            }

            var paddingForIndicator = 4;
            var charAllowed = KOTData.CharPerLine - paddingForIndicator;
            // The column header is "Item Name" padded to the name width, then "Qty", giving 31
            // characters at 32 per line.
            textToPrint = ("Item Name").PadRight(charAllowed) + "Qty";

            if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
            {
                graphics.DrawString(textToPrint, KOTFont, new SolidBrush(Color.Black), x, y);
                KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                y = y + KOTFontHeight + 5;
                if (NextPage(ev, y))
                {
                    ev.HasMorePages = true;
                    return;
                }
            }
            lineNumberInPaper++;

            if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
            {
                graphics.DrawString(FillCompleteLine('-', KOTData.CharPerLine), KOTFont, new SolidBrush(Color.Black), x, y);
                KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                y = y + KOTFontHeight + 5;
                if (NextPage(ev, y))
                {
                    ev.HasMorePages = true;
                    return;
                }
            }
            lineNumberInPaper++;


            for (int i = 0; i < whatToPrint.Count; i++)
            {
                var stringToPrint = whatToPrint[i];
                if (!string.IsNullOrEmpty(stringToPrint))
                {
                    if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                    {
                        ev.Graphics.DrawString(stringToPrint, KOTFont, drawBrush, x, y, new StringFormat());
                        y = y + KOTFontHeight + 5;
                        KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                        if (NextPage(ev, y))
                        {
                            ev.HasMorePages = true;
                            return;
                        }
                    }
                    lineNumberInPaper++;

                }
                else
                {
                    // Empty entries between items add GapInBetween to y and take no line number.
                    y = y + KOTData.GapInBetween;
                }
            }

            if (!string.IsNullOrEmpty(KOTData.Comment))
            {
                textToPrint = FillCompleteLine('-', KOTData.CharPerLine);
                if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                {
                    ev.Graphics.DrawString(textToPrint, headerFont, drawBrush, x, y, new StringFormat());
                    KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                    y = y + headerFontHeight + 5;
                    if (NextPage(ev, y))
                    {
                        ev.HasMorePages = true;
                        return;
                    }
                }
                lineNumberInPaper++;

                textToPrint = string.Format("Comment:");
                if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                {
                    ev.Graphics.DrawString(textToPrint, headerFont, drawBrush, x, y, new StringFormat());
                    KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                    y = y + headerFontHeight + 5;
                    if (NextPage(ev, y))
                    {
                        ev.HasMorePages = true;
                        return;
                    }
                }
                lineNumberInPaper++;

                // The comment is cut into fixed CharPerLine pieces with no word breaks. 70
                // characters at 32 per line give lines of 32, 32 and 6; the last piece takes the
                // remainder.
                var noOfLinesInComment = (int)Math.Ceiling(((KOTData.Comment).Length) / (double)KOTData.CharPerLine);

                for (int i = 1; i <= noOfLinesInComment; i++)
                {

                    if (i == noOfLinesInComment)
                    {
                        textToPrint = string.Format(KOTData.Comment.Substring((i - 1) * KOTData.CharPerLine));
                        if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                        {
                            ev.Graphics.DrawString(textToPrint, headerFont, drawBrush, x, y, new StringFormat());
                            KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                            y = y + headerFontHeight + 5;
                            if (NextPage(ev, y))
                            {
                                ev.HasMorePages = true;
                                return;
                            }
                        }
                        lineNumberInPaper++;
                    }
                    else
                    {
                        textToPrint = string.Format(KOTData.Comment.Substring((i - 1) * KOTData.CharPerLine, KOTData.CharPerLine));
                        if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                        {
                            ev.Graphics.DrawString(textToPrint, headerFont, drawBrush, x, y, new StringFormat());
                            KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                            y = y + headerFontHeight + 5;
                            if (NextPage(ev, y))
                            {
                                ev.HasMorePages = true;
                                return;
                            }
                        }
                        lineNumberInPaper++;
                    }

                }
            }


            // A dashed rule comes before the bottom block whenever either the source or the set id
            // is printed there.
            if (KOTData.OrderSourcePosition >= 2 || KOTData.SetIdPosition >= 2)
            {
                textToPrint = FillCompleteLine('-', KOTData.CharPerLine);
                if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                {
                    ev.Graphics.DrawString(textToPrint, KOTFont, drawBrush, x, y, new StringFormat());
                    KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                    y = y + KOTFontHeight + 5;
                    if (NextPage(ev, y))
                    {
                        ev.HasMorePages = true;
                        return;
                    }
                }
                lineNumberInPaper++;
            }


            if (KOTData.OrderSourcePosition >= 2)
            {

                if (!KOTData.IsOnlineOrder)
                {
                    textToPrint = GetTextInMiddle("TABLE: " + KOTData.TableNumber, ' ', KOTData.CharPerLine);
                }
                else
                {
                    textToPrint = GetTextInMiddle(string.Format("{0}", KOTData.Source), ' ', KOTData.CharPerLine);
                }

                if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                {
                    ev.Graphics.DrawString(textToPrint, KOTFont, drawBrush, x, y, new StringFormat());
                    KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                    y = y + KOTFontHeight + 5;
                    if (NextPage(ev, y))
                    {
                        ev.HasMorePages = true;
                        return;
                    }
                }
                lineNumberInPaper++;
            }

            if (KOTData.SetIdPosition >= 2)
            {
                textToPrint = "Set Id : " + KOTData.SetId;
                if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                {
                    ev.Graphics.DrawString(textToPrint, headerFont, drawBrush, x, y, new StringFormat());
                    KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                    y = y + headerFontHeight + 5;
                    if (NextPage(ev, y))
                    {
                        ev.HasMorePages = true;
                        return;
                    }
                }
                lineNumberInPaper++;
            }

            // Closing banner: cancelled KOTs repeat the cancel marker, and the others print a
            // fixed centred text between dashes.
            if (KOTData.Type == KOTType.Cancel)
            {
                textToPrint = GetTextInMiddle(" CANCEL KOT ", 'x', KOTData.CharPerLine);
            }
            else
            {
                textToPrint = GetTextInMiddle("QuadaTra POS", '-', KOTData.CharPerLine);
            }

            if (!KOT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
            {
                ev.Graphics.DrawString(textToPrint, headerFont, drawBrush, x, y, new StringFormat());
                KOT_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                y = y + headerFontHeight + 2;
                if (NextPage(ev, y))
                {
                    ev.HasMorePages = true;
                    return;
                }
            }
            lineNumberInPaper++;

            // Reaching this point means every line has been drawn, so the job ends after this
            // page.
            ev.HasMorePages = false;

            LogDebug(string.Format("****Finished the Printing KOT Code For Order Id {0}***", KOTData.OrderId));
        }

        /// <summary>
        /// Prints each bill as its own document. A printed confirmation is posted only when Print
        /// returns without an exception. A failure is logged and the next bill still prints.
        /// </summary>
        private static void PrintBill(List<Bill> list)
        {
            foreach (var bill in list)
            {
                try
                {
                    var ps = new PrinterSettings();
                    ps.PrinterName = bill.PrinterName;

                    var pd = new PrintDocument()
                    {
                        PrinterSettings = ps
                    };

                    pd.DefaultPageSettings.Margins = new Margins(0, 0, 10, 10);

                    // Reset before Print for the same reason as in PrintKOT.
                    BILL_LINE_NUMBER_PRINTED_LOOKUP = new Dictionary<int, bool>();

                    pd.PrintPage += (object s, PrintPageEventArgs arg) => PrintBillToPaper(bill, arg);
                    pd.Print();

                    // Sits after Print inside the try, so a failed print skips the confirmation.
                    ApiCallForBillPrintedSuccessFlag(bill);

                }
                catch (Exception ex)
                {
                    LogError("Bill print failed for the printer " + bill.PrinterName + " with the error ==> " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Draws one page of a bill using the same resume scheme as PrintKOTToPaper, with
        /// PrintTextOnPaperForBill drawing multi-line blocks and returning -1 once the page is
        /// full. From the top, the layout is: optional logo, configured header lines, date, bill
        /// number, table, sub-headers, item table, bill components, grand total, optional QR code
        /// with title, and footer lines.
        /// </summary>
        private static void PrintBillToPaper(Bill bill, PrintPageEventArgs ev)
        {
            LogInfo("Bill print for order id " + bill.BillNumber + " to the printer " + bill.PrinterName);

            var lineNumberInPaper = 0;

            if (!string.IsNullOrEmpty(bill.TableNumber))
            {
                LogInfo("For Table Number " + bill.TableNumber, false);
            }
            // Zero means unset. The fallback to CharPerLine is written into the bill, so later
            // page passes see the same value.
            if (bill.CharPerLineForMostImportant == 0)
            {
                bill.CharPerLineForMostImportant = bill.CharPerLine;
            }

            SolidBrush drawBrush = new SolidBrush(Color.Black);

            var x = 5;
            var y = bill.TopPadding;
            var graphics = ev.Graphics;

            var headerFont = new Font(bill.FontName, bill.FontSize, FontStyle.Bold);
            var headerFontHeight = (int)headerFont.GetHeight();

            // Two points larger; used for the table line and the grand total.
            var billFont = new Font(bill.FontName, bill.FontSize + 2, FontStyle.Bold);

            var textToPrint = string.Empty;

            // The logo is drawn only when one was configured at setup and the bill asks for it. A
            // missing file is logged and the layout continues without it.
            if (!string.IsNullOrEmpty(runTimeInformation.LogoFileName) && bill.PrintLogo)
            {
                if (File.Exists(runTimeInformation.LogoPath))
                {
                    if (!BILL_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                    {
                        var logoImage = Image.FromFile(runTimeInformation.LogoPath);
                        var leftPosition = bill.LogoLeftPosition;
                        var topPosition = bill.LogoTopPosition;
                        var imageWidthInPX = bill.LogoWidth;
                        var imageHeightInPX = bill.LogoHeight;

                        // The rectangle uses the bill's own left and top positions, not the
                        // running y, and scales the image to LogoWidth by LogoHeight. y then moves
                        // down by height plus top offset plus 5.
                        RectangleF rectF = new RectangleF(leftPosition, topPosition, imageWidthInPX, imageHeightInPX);
                        ev.Graphics.DrawImage(logoImage, rectF);
                        // Image.FromFile keeps the file locked until the image is disposed.
                        // Disposing right after drawing releases it before the next page or bill.
                        logoImage.Dispose();

                        y += ((int)imageHeightInPX + ((int)topPosition) + 5);


                        BILL_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);



                        if (NextPage(ev, y))
                        {
                            ev.HasMorePages = true;
                            return;
                        }


                    }
                    lineNumberInPaper++;
                }
                else
                {
                    LogInfo("Logo is missing. Contact support team to get the new printing service");
                }
            }

            // Each header line brings its own width, size, weight, alignment and bottom gap.
            // Alignment 1 centres the text with isFontImportant set, which shifts it 2 or 3
            // columns left of centre when there is room (see GetTextInMiddle).
            if (bill.HeaderLinesV2 != null && bill.HeaderLinesV2.Count > 0)
            {
                foreach (var item in bill.HeaderLinesV2)
                {
                    if (item.IsVisible)
                    {
                        textToPrint = item.Content;
                        var isMiddleAligned = false;
                        if (item.Alignment == 1)
                        {
                            textToPrint = GetTextInMiddle(textToPrint, ' ', item.CharPerLine, true);
                            isMiddleAligned = true;
                        }

                        var fontToBeUsed = new Font(bill.FontName, item.FontSize, item.IsBold ? FontStyle.Bold : FontStyle.Regular);
                        y = PrintTextOnPaperForBill(textToPrint, item.CharPerLine, ev, ref lineNumberInPaper, drawBrush, x, y, fontToBeUsed, isMiddleAligned, item.BottomPadding);

                        // A value of -1 means the page filled up inside the helper, which has
                        // already set HasMorePages.
                        if (y == -1)
                        {
                            return;
                        }
                    }

                }
            }

            if (!bill.HideDisplayDate)
            {
                y += 10;
                textToPrint = "Date: " + bill.DisplayDate;
                if (!BILL_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                {
                    ev.Graphics.DrawString(textToPrint, headerFont, drawBrush, x, y, new StringFormat());
                    y = y + headerFontHeight + 5;
                    BILL_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                    if (NextPage(ev, y))
                    {
                        ev.HasMorePages = true;
                        return;
                    }
                }
                lineNumberInPaper++;
            }


            if (!bill.HideBillNumber)
            {
                textToPrint = "Bill Number: " + bill.BillNumberDisplay;
                if (!BILL_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                {
                    ev.Graphics.DrawString(textToPrint, headerFont, drawBrush, x, y, new StringFormat());
                    y = y + headerFontHeight + 5;
                    BILL_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                    if (NextPage(ev, y))
                    {
                        ev.HasMorePages = true;
                        return;
                    }
                }
                lineNumberInPaper++;
            }


            if (!bill.HideTableNumber)
            {
                if (!string.IsNullOrEmpty(bill.TableNumber))
                {
                    y += 5;
                    // The table line is centred in CharPerLine and drawn in the larger bill font.
                    textToPrint = GetTextInMiddle("Table: " + bill.TableNumber, ' ', bill.CharPerLine);
                    if (!BILL_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                    {
                        ev.Graphics.DrawString(textToPrint, billFont, drawBrush, x, y, new StringFormat());
                        y = y + (int)billFont.GetHeight() + 5;
                        BILL_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                        if (NextPage(ev, y))
                        {
                            ev.HasMorePages = true;
                            return;
                        }
                    }
                    lineNumberInPaper++;
                }
            }



            foreach (var billSubHeader in bill.SubHeaderLines)
            {

                // Each sub-header is centred piece by piece in CharPerLine, using the normal font.
                y = PrintTextOnPaperForBill(billSubHeader, bill.CharPerLine, ev, ref lineNumberInPaper, drawBrush, x, y, headerFont, true);

                if (y == -1)
                {
                    return;
                }
            }

            if (bill.SubHeaderLines != null && bill.SubHeaderLines.Count > 0)
            {
                y += 10;
            }

            var orderQuantityPlaceHolderLength = 4;
            var priceLength = 7;
            // Item rows reserve 4 columns for quantity and 7 for price. At 40 per line the name
            // gets 29 columns: "Masala Dosa" padded to 29, then " 2   ", then "Rs.120".
            var charAllowed = bill.CharPerLine - orderQuantityPlaceHolderLength - priceLength;

            if (!BILL_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
            {
                graphics.DrawString(FillCompleteLine('-', bill.CharPerLine), headerFont, new SolidBrush(Color.Black), x, y);
                y = y + headerFontHeight + 5;
                BILL_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                if (NextPage(ev, y))
                {
                    ev.HasMorePages = true;
                    return;
                }
            }
            lineNumberInPaper++;

            // The column header uses the same name width, with "Qty" padded to 7 and then
            // "Amount".
            textToPrint = ("Name").PadRight(charAllowed) + ("Qty").PadRight(priceLength) + "Amount";
            if (!BILL_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
            {
                graphics.DrawString(textToPrint, headerFont, new SolidBrush(Color.Black), x, y);
                y = y + headerFontHeight + 5;
                BILL_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                if (NextPage(ev, y))
                {
                    ev.HasMorePages = true;
                    return;
                }
            }
            lineNumberInPaper++;

            if (!BILL_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
            {
                graphics.DrawString(FillCompleteLine('-', bill.CharPerLine), headerFont, new SolidBrush(Color.Black), x, y);
                y = y + headerFontHeight + 5;
                BILL_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                if (NextPage(ev, y))
                {
                    ev.HasMorePages = true;
                    return;
                }
            }
            lineNumberInPaper++;

            foreach (var item in bill.Items)
            {
                var whatToPrint = new List<string>();
                try
                {
                    var lineNumber = 0;
                    // Names wrap at spaces, and only the first line carries quantity and price. An
                    // HSN code, when present, adds its own line under the name.
                    var wrappedTextLines = NiceWrappedText(item.Name, charAllowed);

                    foreach (var lineText in wrappedTextLines)
                    {
                        if (lineNumber == 0)
                        {
                            whatToPrint.Add(string.Format("{0}{1}{2}", lineText.PadRight(charAllowed), (" " + item.Quantity.ToString().PadRight(orderQuantityPlaceHolderLength)), string.Format("Rs." + item.Price)));
                        }
                        else
                        {
                            whatToPrint.Add(lineText.PadRight(charAllowed));
                        }

                        lineNumber++;
                    }

                    if (!string.IsNullOrWhiteSpace(item.HSNCode))
                    {
                        whatToPrint.Add("HSN: " + item.HSNCode);
                    }


                }
                catch (ApplicationException exception)
                {
                    LogError(exception.Message, exception);

                    var noOfLines = (int)Math.Ceiling(((item.Name).Length) / (double)charAllowed);

                    for (int i = 0; i < noOfLines; i++)
                    {
                        int charLengthToPrint = Math.Min(charAllowed, item.Name.Length - charAllowed * i);

                        if (i == 0)
                        {
                            whatToPrint.Add(string.Format("{0}{1}{2}", item.Name.Substring((i * charAllowed), charLengthToPrint).PadRight(charAllowed), (" " + item.Quantity.ToString().PadRight(orderQuantityPlaceHolderLength)), string.Format("Rs." + item.Price)));
                        }
                        else
                        {
                            whatToPrint.Add(item.Name.Substring((i * charAllowed), charLengthToPrint).PadRight(charAllowed));
                        }


                    }
                }


                foreach (var stringToPrint in whatToPrint)
                {
                    // Each item line is also echoed to the console when the page is drawn.
                    Console.WriteLine(stringToPrint);
                    if (!BILL_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                    {
                        ev.Graphics.DrawString(stringToPrint, headerFont, new SolidBrush(Color.Black), x, y, new StringFormat());

                        y = y + headerFontHeight + 2;
                        BILL_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                        if (NextPage(ev, y))
                        {
                            ev.HasMorePages = true;
                            return;
                        }
                    }
                    lineNumberInPaper++;
                }
                // Adds 8 units of space after every item.
                y = y + 8;
            }


            if (!BILL_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
            {
                graphics.DrawString(FillCompleteLine('-', bill.CharPerLine), headerFont, new SolidBrush(Color.Black), x, y);
                y = y + headerFontHeight + 5;
                BILL_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                if (NextPage(ev, y))
                {
                    ev.HasMorePages = true;
                    return;
                }
            }
            lineNumberInPaper++;

            // Each component is right-aligned by prefixing spaces up to CharPerLine. "Tax: 18" (7
            // characters) at 40 per line gets 33 spaces. A string longer than the line gets no
            // padding and wraps inside the helper.
            foreach (var billComponent in bill.BillComponents)
            {
                y = y + 5;
                var billString = billComponent.Key + ": " + billComponent.Value;

                var countOfCharactersToBeAdded = (bill.CharPerLine - billString.Length);

                var billData = new StringBuilder();

                for (int i = 0; i < countOfCharactersToBeAdded; i++)
                {
                    billData.Append(" ");
                }

                billData.Append(billString);

                y = PrintTextOnPaperForBill(billData.ToString(), bill.CharPerLine, ev, ref lineNumberInPaper, drawBrush, x, y, headerFont, false);

                if (y == -1)
                {
                    return;
                }

            }


            if (!BILL_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
            {
                graphics.DrawString(FillCompleteLine('-', bill.CharPerLine), headerFont, new SolidBrush(Color.Black), x, y);
                y = y + headerFontHeight + 5;
                BILL_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                if (NextPage(ev, y))
                {
                    ev.HasMorePages = true;
                    return;
                }
            }
            lineNumberInPaper++;

            // The grand total is centred in CharPerLineForMostImportant and drawn in the larger
            // font. GetTextInMiddle throws if the text is longer than that width.
            var grandTotalToPrint = GetTextInMiddle("GRAND TOTAL: Rs. " + bill.GrandTotal, ' ', bill.CharPerLineForMostImportant);

            y = PrintTextOnPaperForBill(grandTotalToPrint, bill.CharPerLineForMostImportant, ev, ref lineNumberInPaper, drawBrush, x, y, billFont, true);

            if (y == -1)
            {
                return;
            }

            y = y + 5;

            if (!BILL_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
            {
                graphics.DrawString(FillCompleteLine('-', bill.CharPerLine), headerFont, new SolidBrush(Color.Black), x, y);
                y = y + headerFontHeight + 5;
                BILL_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                if (NextPage(ev, y))
                {
                    ev.HasMorePages = true;
                    return;
                }

            }
            lineNumberInPaper++;

            // Unlike the logo, the QR code is placed at the running y plus 10, at
            // QRCodeLeftPosition.
            if (!string.IsNullOrEmpty(runTimeInformation.QRCodeFileName) && bill.PrintQRCode)
            {
                if (File.Exists(runTimeInformation.QRCodePath))
                {
                    if (!BILL_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                    {
                        var qrCodeImage = Image.FromFile(runTimeInformation.QRCodePath);
                        var leftPosition = bill.QRCodeLeftPosition;
                        var imageWidthInPX = bill.QRCodeWidth;
                        var imageHeightInPX = bill.QRCodeHeight;
                        y = y + 10;
                        RectangleF rectF = new RectangleF(leftPosition, y, imageWidthInPX, imageHeightInPX);
                        ev.Graphics.DrawImage(qrCodeImage, rectF);
                        qrCodeImage.Dispose();

                        y += ((int)imageHeightInPX + 5);


                        BILL_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                        if (NextPage(ev, y))
                        {
                            ev.HasMorePages = true;
                            return;
                        }
                    }
                    lineNumberInPaper++;

                    // The optional title is centred under the QR code.
                    if (!string.IsNullOrWhiteSpace(bill.QRCodeTitle))
                    {
                        if (!BILL_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(lineNumberInPaper))
                        {
                            y = PrintTextOnPaperForBill(bill.QRCodeTitle, bill.CharPerLine, ev, ref lineNumberInPaper, drawBrush, x, y, headerFont, true);

                            if (y == -1)
                            {
                                return;
                            }

                            y = y + 5;

                            BILL_LINE_NUMBER_PRINTED_LOOKUP.Add(lineNumberInPaper, true);
                            if (NextPage(ev, y))
                            {
                                ev.HasMorePages = true;
                                return;
                            }
                        }
                        lineNumberInPaper++;
                    }
                }
                else
                {
                    LogInfo("QR Code is missing. Contact support team to get the new printing service");
                }


            }

            // Leaves a gap before the footer lines, which are centred piece by piece like the
            // sub-headers.
            y += 10;

            foreach (var footerText in bill.FooterLines)
            {
                y = PrintTextOnPaperForBill(footerText, bill.CharPerLine, ev, ref lineNumberInPaper, drawBrush, x, y, headerFont, true);

                if (y == -1)
                {
                    return;
                }

            }

            ev.HasMorePages = false;

            LogDebug("****Finished the Printing Bill Code For Order Id " + bill.BillNumber + "***", false);


        }

        /// <summary>
        /// Greedy word wrap: words join the current line, separated by single spaces, while it
        /// stays within numberOfCharAvailable; otherwise the line is stored and the word starts a
        /// new one. "Paneer Butter Masala" at 12 gives "Paneer", "Butter", "Masala", and at 13
        /// gives "Paneer Butter", "Masala". A word longer than the limit throws
        /// ApplicationException, which callers treat as the signal to cut at fixed widths. Empty or
        /// all-space text yields an empty list.
        /// </summary>
        private static List<string> NiceWrappedText(string text, int numberOfCharAvailable)
        {
            var list = new List<string>();
            var words = text.Trim().Split(' ');
            var restOfTheString = string.Empty;
            foreach (var word in words)
            {
                if (word.Length > numberOfCharAvailable)
                {
                    throw new ApplicationException(word + " length is more than the number of char allowed so we will use the old method");
                }

                // TrimStart drops the leading space added while the line is still empty, so the
                // first word is measured without it.
                if ((restOfTheString + " " + word).TrimStart().Length <= numberOfCharAvailable)
                {
                    restOfTheString += (" " + word);
                    restOfTheString = restOfTheString.TrimStart();
                }
                else
                {
                    list.Add(restOfTheString);
                    restOfTheString = word;
                }
            }

            if (!string.IsNullOrEmpty(restOfTheString))
            {
                list.Add(restOfTheString);
            }

            return list;
        }

        /// <summary>
        /// Prints a bill text block: cuts the text into pieces of charAllowed characters (50
        /// characters at 40 give 40 and 10), optionally centres each piece, and draws them downward
        /// from startY with nextLineGap between lines. Each piece takes one paper line number
        /// through the ref parameter and is skipped when already recorded. Returns the y below the
        /// last line, or -1 after setting HasMorePages when the page fills; the caller must then
        /// return at once. Empty text draws nothing and returns startY.
        /// </summary>
        private static int PrintTextOnPaperForBill(string text, int charAllowed, PrintPageEventArgs ev, ref int paperLineNumber, SolidBrush drawBrush, int startX, int startY, Font font, bool middleAligned ,int nextLineGap = 5)
        {
            var fontHeight = (int)font.GetHeight();

            var numberOfLinesRequired = (int)Math.Ceiling(((text).Length) / (double)charAllowed);

            var linesToPrint = new List<string>();

            for (int i = 0; i < numberOfLinesRequired; i++)
            {
                int charLengthToPrint = Math.Min(charAllowed, text.Length - charAllowed * i);
                linesToPrint.Add(text.Substring((i * charAllowed), charLengthToPrint));
            }

            foreach (var lineToPrint in linesToPrint)
            {
                if (!BILL_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(paperLineNumber))
                {
                    ev.Graphics.DrawString((middleAligned) ? GetTextInMiddle(lineToPrint, ' ', charAllowed) : lineToPrint, font, drawBrush, startX, startY, new StringFormat());
                    startY = startY + fontHeight + nextLineGap;
                    BILL_LINE_NUMBER_PRINTED_LOOKUP.Add(paperLineNumber, true);
                    if (NextPage(ev, startY))
                    {
                        ev.HasMorePages = true;
                        return -1;
                    }
                }

                paperLineNumber++;
            }

            return startY;
        }
       
        /// <summary>
        /// Prints each thermal content document with 10-unit margins on all sides. There is no
        /// per-document catch, so a failure stops the remaining documents and reaches the handler
        /// in ProcessResponse.
        /// </summary>
        private static void PrintContent(List<ThermalPrintContent> list)
        {
            foreach (var content in list)
            {
                var ps = new PrinterSettings();
                ps.PrinterName = content.PrinterName;

                var pd = new PrintDocument()
                {
                    PrinterSettings = ps
                };

                pd.DefaultPageSettings.Margins = new Margins(10, 10, 10, 10);

                THERMAL_CONTENT_LINE_NUMBER_PRINTED_LOOKUP = new Dictionary<int, bool>();

                pd.PrintPage += (object s, PrintPageEventArgs arg) => PrintThermalContentToPaper(content, arg);
                pd.Print();
            }
        }

        /// <summary>
        /// Draws one page of free-form content. Each entry of content.Lines is a row of one, two or
        /// three text parts drawn from the same y; rows with any other number of parts are skipped.
        /// Large parts use the larger font and CharPerLineForMostImportant. Parts use up line
        /// numbers in order, so resuming across pages works as it does for bills.
        /// </summary>
        private static void PrintThermalContentToPaper(ThermalPrintContent content, PrintPageEventArgs ev)
        {
            int lineNumberInPaper = 0;

            SolidBrush drawBrush = new SolidBrush(Color.Black);

            var x = 5;
            var y = content.TopPadding;

            var headerFont = new Font(content.FontName, content.FontSize, FontStyle.Bold);
            var textFont = new Font(content.FontName, content.FontSize + 2, FontStyle.Bold);

            foreach (var line in content.Lines)
            {
                if (line.Count == 1)
                {
                    y = PrintTextOnPaperForThermalContent(line[0].Content, line[0].FontSize == FontSize.Large ? content.CharPerLineForMostImportant : content.CharPerLine, ev, ref lineNumberInPaper, drawBrush, x, y,
                                                (line[0].FontSize == FontSize.Large ? textFont : headerFont), line[0].TextAlignment == TextAlignment.Center);

                    if (y == -1)
                    {
                        return;
                    }
                }
                // print in a single line left and right corner
                else if (line.Count == 2)
                {
                    // The right part is left-padded so that it ends at the full width, and the
                    // left part wraps within what remains less one column. At 32 per line with
                    // "Rs.250" on the right, the left wraps at 25 and the right is padded to 32.
                    var maximumCharWhichAreVisible = line[1].Content.Length;
                    var charAllowedInFirstText = (line[0].FontSize == FontSize.Large ? content.CharPerLineForMostImportant : content.CharPerLine) - maximumCharWhichAreVisible;

                    int y1 = PrintTextOnPaperForThermalContent(line[0].Content, charAllowedInFirstText - 1, ev, ref lineNumberInPaper, drawBrush, x, y,
                                                (line[0].FontSize == FontSize.Large ? textFont : headerFont), line[0].TextAlignment == TextAlignment.Center);

                    int y2 = PrintTextOnPaperForThermalContent(line[1].Content.PadLeft(charAllowedInFirstText + maximumCharWhichAreVisible), (line[1].FontSize == FontSize.Large ? content.CharPerLineForMostImportant : content.CharPerLine),
                                                ev, ref lineNumberInPaper, drawBrush, x, y, (line[1].FontSize == FontSize.Large ? textFont : headerFont), line[1].TextAlignment == TextAlignment.Center);

                    // The row ends below the taller of the two parts. If either part hit the page
                    // end, the method returns after this.
                    y = Math.Max(y1, y2);

                    if (Math.Min(y1, y2) == -1)
                    {
                        return;
                    }
                }
                // print three thing in same line
                else if (line.Count == 3)
                {
                    // The three columns take 50%, 16% and 34% of the line, truncated: at 32 per
                    // line that is 16, 5 and 10. The first part wraps at 15. The middle part is
                    // padded past the first column and always centred, in the first part's font.
                    // The last part is padded to the line width less 2 and drawn within the sum of
                    // all three widths.
                    var firstColumnWidth = (int)((((line[0].FontSize == FontSize.Large ? content.CharPerLineForMostImportant : content.CharPerLine)) * 0.5));
                    var secondColumnWidth = (int)((((line[1].FontSize == FontSize.Large ? content.CharPerLineForMostImportant : content.CharPerLine)) * 0.16));
                    var thirdColumnWidth = (int)((((line[2].FontSize == FontSize.Large ? content.CharPerLineForMostImportant : content.CharPerLine)) * 0.34));

                    int y1 = PrintTextOnPaperForThermalContent(line[0].Content, firstColumnWidth - 1, ev, ref lineNumberInPaper, drawBrush, x, y,
                                                (line[0].FontSize == FontSize.Large ? textFont : headerFont), line[0].TextAlignment == TextAlignment.Center);

                    int y2 = PrintTextOnPaperForThermalContent(line[1].Content.PadLeft(firstColumnWidth + line[1].Content.Length), firstColumnWidth + secondColumnWidth - 1, ev, ref lineNumberInPaper, drawBrush, x, y,
                                                (line[0].FontSize == FontSize.Large ? textFont : headerFont), true);

                    int y3 = PrintTextOnPaperForThermalContent(line[2].Content.PadLeft((line[2].FontSize == FontSize.Large ? content.CharPerLineForMostImportant : content.CharPerLine) - 2), firstColumnWidth + secondColumnWidth + thirdColumnWidth,
                                                ev, ref lineNumberInPaper, drawBrush, x, y, (line[2].FontSize == FontSize.Large ? textFont : headerFont), line[2].TextAlignment == TextAlignment.Center);

                    y = Math.Max(y3, Math.Max(y1, y2));

                    if (Math.Min(y3, Math.Min(y1, y2)) == -1)
                    {
                        return;
                    }
                }
            }

            ev.HasMorePages = false;
        }

        /// <summary>
        /// Same as PrintTextOnPaperForBill, but records into the thermal lookup and always uses a
        /// 5-unit gap between lines.
        /// </summary>
        private static int PrintTextOnPaperForThermalContent(string text, int charAllowed, PrintPageEventArgs ev, ref int paperLineNumber, SolidBrush drawBrush, int startX, int startY, Font font, bool middleAligned)
        {
            var fontHeight = (int)font.GetHeight();

            var numberOfLinesRequired = (int)Math.Ceiling(((text).Length) / (double)charAllowed);

            var linesToPrint = new List<string>();

            for (int i = 0; i < numberOfLinesRequired; i++)
            {
                int charLengthToPrint = Math.Min(charAllowed, text.Length - charAllowed * i);
                linesToPrint.Add(text.Substring((i * charAllowed), charLengthToPrint));
            }

            foreach (var lineToPrint in linesToPrint)
            {
                if (!THERMAL_CONTENT_LINE_NUMBER_PRINTED_LOOKUP.ContainsKey(paperLineNumber))
                {
                    ev.Graphics.DrawString((middleAligned) ? GetTextInMiddle(lineToPrint, ' ', charAllowed) : lineToPrint, font, drawBrush, startX, startY, new StringFormat());
                    startY = startY + fontHeight + 5;
                    THERMAL_CONTENT_LINE_NUMBER_PRINTED_LOOKUP.Add(paperLineNumber, true);
                    if (NextPage(ev, startY))
                    {
                        ev.HasMorePages = true;
                        return -1;
                    }
                }

                paperLineNumber++;
            }

            return startY;
        }

        /// <summary>
        /// Sends a POST with an empty body to confirm that a bill was printed; the response body is
        /// read and discarded. Both timeouts are 15 seconds. Any failure, including a timeout or an
        /// error status, which HttpWebRequest raises as WebException, is only logged and not
        /// retried.
        /// </summary>
        private static void ApiCallForBillPrintedSuccessFlag(Bill bill)
        {
            try
            {
                var apiEndPoint = runTimeInformation.HostURL + "/api/Restaurant/" + runTimeInformation.RestaurantId + "/Order/" + bill.BillNumber + "/PrintingServicePrintedSuccessfully";

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(apiEndPoint);
                request.Timeout = 15 * 1000;
                request.Method = "POST";
                request.ReadWriteTimeout = 15 * 1000;
                request.ContentType = "application/json";
                request.ContentLength = 0;

                request.Headers.Add("QuadaTra-Client-Version", runTimeInformation.Version);

                LogDebug("We are about to make request for bill print success confirmation : " + bill.BillNumber, false);

                string returnValue = string.Empty;
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream dataStream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(dataStream))
                        {
                            returnValue = reader.ReadToEnd();

                        }
                    }
                }


                LogInfo("Done with the bill print success confirmation : " + bill.BillNumber + " to the printer : " + bill.PrinterName);

            }
            catch (Exception exception)
            {
                LogError("Error while sending the bill print status " + bill.BillNumber, exception);
            }
        }


        /// <summary>
        /// Polls without end: each pass sends a GET with 30-second timeouts, reads the whole body
        /// and hands it to ProcessResponse. A request or read failure increments errorCount and
        /// sleeps 5 seconds per consecutive error before the next attempt. With long polling
        /// enabled the next request follows at once; otherwise each pass first waits one second.
        /// </summary>
        private static void StartLongPolling(long timestamp)
        {
            while (true)
            {
                try
                {
                    if (!runTimeInformation.IsLongPollingEnabled)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }

                    // The URL carries lastPollingTimeStamp: the start time at first, then the TimeStamp
                    // of the last successful answer.
                    var apiEndPoint = string.Format("{0}/api/Restaurant/{1}/PrintKOTv2/{2}", runTimeInformation.HostURL, runTimeInformation.RestaurantId, lastPollingTimeStamp);

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(apiEndPoint);
                    request.Timeout = 30 * 1000;
                    request.ReadWriteTimeout = 30 * 1000;

                    // Client details go out as headers on every poll: version, local IPv4
                    // addresses, host URL, polling mode and installed printers.
                    request.Headers.Add("QuadaTra-Client-Version", runTimeInformation.Version);
                    request.Headers.Add("QuadaTra-Client-IP", GetLocalIPAddress());
                    request.Headers.Add("QuadaTra-Client-Host", runTimeInformation.HostURL);
                    request.Headers.Add("QuadaTra-Client-LongPollingEnabled", runTimeInformation.IsLongPollingEnabled ? "true" : "false");
                    request.Headers.Add("QuadaTra-Client-Installed-Printers", string.Join(",", INSTALLED_PRINTERS.ToArray()));

                    string returnValue = string.Empty;

                    Console.WriteLine();
                    LogInfo(string.Format("{0} : Connected...", DateTime.Now), true);


                    using (WebResponse response = request.GetResponse())
                    {
                        using (Stream dataStream = response.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(dataStream))
                            {
                                returnValue = reader.ReadToEnd();
                            }
                        }
                    }

                    // ProcessResponse handles its own errors, so exceptions reaching the catch
                    // below come from building the request, from the network or from reading the
                    // body.
                    ProcessResponse(returnValue);
                }
                catch (Exception ex)
                {
                    errorCount++;

                    LogError(string.Format("{0} : Error => {1} and error count number is {2}. We will retry to connect after {3} seconds", DateTime.Now, ex.Message, errorCount, 5 * errorCount), ex);

                    System.Threading.Thread.Sleep(5 * errorCount * 1000);
                }

            }
        }

        /// <summary>
        /// Deserialises the server answer and, on success, clears errorCount, stores the returned
        /// TimeStamp, and prints KOTs, then bills, then thermal contents. The timestamp is stored
        /// before printing, so the next poll uses it even if printing throws. Any exception is
        /// logged here and not rethrown, so the loop carries on.
        /// </summary>
        private static void ProcessResponse(string data)
        {
            try
            {
                LogDebug("We are about to Deserialize the response from the server..", true);
                // An empty or "null" body deserialises to null, and the IsSuccess access below
                // then throws into the catch.
                var pollingResult = Newtonsoft.Json.JsonConvert.DeserializeObject<JSONResponse<LongPollingResponse>>(data);
                LogDebug("We have Deserialize the response from the server..", true);

                if (pollingResult.IsSuccess)
                {
                    errorCount = 0;

                    lastPollingTimeStamp = pollingResult.Result.TimeStamp;

                    Console.WriteLine(string.Format("{0} : Processing server response...", DateTime.Now));

                    LogDebug("We are sending the response for the processing for KOT");
                    PrintKOT(pollingResult.Result.KOT);

                    LogDebug("We are sending the response for the processing for Bill");
                    PrintBill(pollingResult.Result.Bill);

                    LogDebug("Completed Processing...");

                    LogDebug("We are sending the response for the processing for Report");
                    PrintContent(pollingResult.Result.ReportContents);

                    LogDebug("Completed Processing...");
                }
                else
                {
                    // S is logged as received.
                    LogDebug("We have go the not success response from the api " + pollingResult.S);
                }

            }
            catch (Exception ex)
            {
                errorCount++;
                var isNetworkError = false;

                LogDebug("We have got exception in ProcessResponse " + ex.Message);

                Console.WriteLine();
                // When the inner exception is a WebException, the error is logged once under a
                // no-connection banner; otherwise the plain message is logged.
                if (ex.InnerException != null)
                {
                    var e = ex.InnerException as WebException;
                    if (e != null)
                    {
                        LogError("**  NO INTERNENT CONNECTION  **", ex);
                        isNetworkError = true;
                    }
                }

                if (!isNetworkError)
                {
                    LogError(ex.Message, ex);
                }
            }
            finally
            {
                LogDebug(string.Format("We will connect to the server for long poll again... timestamp is {0}", lastPollingTimeStamp), true);
            }
        }

        /// <summary>
        /// Reads the printer names the system reports. A failure is printed to the console, leaves
        /// the list partly filled or empty, and startup continues.
        /// </summary>
        private static void PopulateInstalledPrintersList()
        {
            try
            {
                foreach (String printer in PrinterSettings.InstalledPrinters)
                {
                    INSTALLED_PRINTERS.Add(printer);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine();
                Console.WriteLine("** ERROR **");
                Console.WriteLine(ex.Message);
            }
        }


        /// <summary>
        /// Shows the text in red on the console, then appends the text and, when ex is given, its
        /// message plus stack trace to today's log file as two entries. A failure to write the log
        /// is only reported on the console. The previous console colour is restored at the end.
        /// </summary>
        private static void LogError(string text, Exception ex)
        {
            ConsoleColor previousColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine("......ERROR.......");
            Console.WriteLine(text);
            var detailText = string.Empty;
            if (ex != null)
            {
                detailText += ex.Message;

                if (!string.IsNullOrEmpty(ex.StackTrace))
                {
                    detailText += "... " + ex.StackTrace;
                }
            }
            Console.WriteLine("................................");

            try
            {
                using (StreamWriter w = File.AppendText(GetCurrentLogFile()))
                {
                    Log(text, "ERROR", w);
                    if (!string.IsNullOrEmpty(detailText))
                    {
                        Log(detailText, "ERROR DETAIL", w);
                    }
                }
            }
            catch (Exception exce)
            {
                Console.WriteLine("FAILED TO WRITE TO LOG FILE => " + exce.Message);
            }

            Console.ForegroundColor = previousColor;
        }


        /// <summary>
        /// Writes to the console and appends an INFO entry. A log write failure is only reported on
        /// the console.
        /// </summary>
        private static void LogInfo(string text, bool ignoreRemote = false)
        {
            Console.WriteLine(text);
            try
            {
                using (StreamWriter w = File.AppendText(GetCurrentLogFile()))
                {
                    Log(text, "INFO", w);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("FAILED TO WRITE TO LOG FILE => " + ex.Message);
            }
        }


        /// <summary>
        /// Always appends to the log file. The console copy appears only when debugMode is true,
        /// which no call in this class passes.
        /// </summary>
        private static void LogDebug(string text, bool ignoreRemote = false, bool debugMode = false)
        {
            if (debugMode)
            {
                Console.WriteLine(text);
            }
            try
            {
                using (StreamWriter w = File.AppendText(GetCurrentLogFile()))
                {
                    Log(text, "DEBUG", w);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("FAILED TO WRITE TO LOG FILE => " + ex.Message);
            }
        }

        /// <summary>
        /// Each entry is a blank line, the header with local time and date, a spacer line, the
        /// message, and a dashed rule.
        /// </summary>
        private static void Log(string logMessage, string header, TextWriter w)
        {
            w.Write("\r\n" + header + " : ");
            w.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString());
            w.WriteLine("  :");
            w.WriteLine("  :{0}", logMessage);
            w.WriteLine("-------------------------------");
        }

        /// <summary>
        /// The path changes at local midnight, so on 5 March entries go to "log-5-3.txt". The year
        /// is not in the name, so the same names recur each year.
        /// </summary>
        private static string GetCurrentLogFile()
        {
            var now = DateTime.Now;
            var month = now.Month;
            var day = now.Day;
            return GetLogFilePath(day, month);
        }


        /// <summary>
        /// The settings file holds one value per line: restaurant id, name, then optional logo and
        /// QR file names. Fewer than two lines makes the index access throw, and extra lines are
        /// ignored.
        /// </summary>
        private static void PopulateRunTimeInformation(RuntimeInformation runtimeInformation)
        {
            if (!File.Exists(GetSettingPath()))
            {
                throw new ApplicationException("No setting file created so far");
            }

            var lines = File.ReadAllLines(GetSettingPath());

            runtimeInformation.RestaurantId = lines[0];
            runtimeInformation.RestaurantName = lines[1];

            if (lines.Length > 2)
            {
                runtimeInformation.LogoFileName = lines[2];
            }

            if (lines.Length > 3)
            {
                runtimeInformation.QRCodeFileName = lines[3];
            }
        }


        private static bool IsSettingFileCreated()
        {
            return File.Exists(GetSettingPath());
        }

        private static string GetSettingPath()
        {
            // settings.txt lives next to the executing assembly, so running the program from
            // another folder starts with setup prompts again.
            string assemblyLocation = Assembly.GetExecutingAssembly().Location;
            string path = Path.GetDirectoryName(assemblyLocation);
            var fileName = "settings.txt";

            return Path.Combine(path, fileName);
        }


        /// <summary>
        /// Replaces the settings file and always writes four lines. Absent images are written as
        /// empty strings, which PopulateRunTimeInformation reads back as empty names that skip
        /// drawing.
        /// </summary>
        private static void CreateSettingFile(int restaurantId, string restaurantName, string logoName, string qrCodeName)
        {
            if (File.Exists(GetSettingPath()))
            {
                Console.WriteLine("Settings file exits we are deleting it.");
                File.Delete(GetSettingPath());
            }

            File.WriteAllLines(GetSettingPath(), new[] { restaurantId.ToString(), restaurantName, logoName, qrCodeName });
        }


        /// <summary>
        /// Log files sit beside the executable and are named by day and month, without padding or
        /// year: day 7 of month 11 gives "log-7-11.txt".
        /// </summary>
        private static string GetLogFilePath(int day, int month)
        {
            string assemblyLocation = Assembly.GetExecutingAssembly().Location;
            string path = Path.GetDirectoryName(assemblyLocation);
            var fileName = string.Format("log-{0}-{1}.txt", day, month);

            return Path.Combine(path, fileName);
        }

        /// <summary>
        /// Deletes only the file named for the date two days back; started on 15 March, it removes
        /// "log-13-3.txt". Failures are only reported on the console.
        /// </summary>
        private static void DeleteOldFile()
        {
            try
            {
                DateTime dt = DateTime.Now.AddDays(-2);

                var filePath = GetLogFilePath(dt.Day, dt.Month);
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception exce)
            {
                Console.WriteLine("FAILED TO DELETE OLD FILE => " + exce.Message);
            }
        }


        /// <summary>
        /// Returns totalCharInLine minus 2 copies of filler, one short at each end, so 32 gives 30
        /// dashes. A width of 2 or less gives an empty string.
        /// </summary>
        private static string FillCompleteLine(char filler, int totalCharInLine)
        {
            StringBuilder str = new StringBuilder();

            for (int i = 1; i < totalCharInLine - 1; i++)
            {
                str.Append(filler);
            }

            return str.ToString();
        }


        /// <summary>
        /// Centres text in totalCharInLine characters, padding both sides with filler; the left pad
        /// is half the spare space rounded down, and the right pad takes the rest. With
        /// isFontImportant, the text moves left by 3 columns when the line is under 30 characters,
        /// otherwise 2, if room allows. "TOTAL" in 20 gets 7 on the left, or 4 with
        /// isFontImportant, and the right pad fills to 20. Null text, or text wider than the line,
        /// throws ApplicationException.
        /// </summary>
        private static string GetTextInMiddle(string text, char filler, int totalCharInLine, bool isFontImportant = false)
        {
            if (text == null || text.Length > totalCharInLine)
            {
                throw new ApplicationException("We can not print this text in one line");
            }

            var padding = 2;

            if(totalCharInLine < 30)
            {
                padding = 3;
            }

            var str = new StringBuilder();
            int locationOfText = (totalCharInLine - text.Length) / 2;

            if(isFontImportant && (locationOfText - padding >= 0))
            {
                locationOfText = locationOfText - padding;
            }

            for (int i = 0; i < locationOfText; i++)
            {
                str.Append(filler);
            }

            str.Append(text);

            for (int i = locationOfText + text.Length; i < totalCharInLine; i++)
            {
                str.Append(filler);
            }

            return str.ToString();
        }

        private static bool NextPage(PrintPageEventArgs ev, int currentY)
        {
            // Compares against the height inside the margins rather than the bottom coordinate of
            // MarginBounds. A y exactly equal to it still fits on the page.
            var bottomOfPrintingSurface = ev.MarginBounds.Height;

            if (bottomOfPrintingSurface >= currentY)
            {
                return false;
            }

            return true;
        }

        
        /// <summary>
        /// Joins every IPv4 address of this host with commas, or returns an empty string when there
        /// is none. It is called at startup and on every poll; a DNS lookup failure throws to the
        /// caller.
        /// </summary>
        private static string GetLocalIPAddress()
        {
            var host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());

            var addresses = new List<string>();

            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    addresses.Add(ip.ToString());
                }
            }

            return string.Join(",", addresses.ToArray());
        }
    }
}
