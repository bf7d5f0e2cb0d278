/*
 * Runs the printing program end to end through Run, feeding it settings and queued jobs, then
 * checks what reaches the printer queues, the console, the log and the confirmation file. The
 * helpers build one sample KOT, bill and report with fixed values, so the expected printed lines
 * can be read straight off them. Shape turns a KOT's closing line, whatever word it holds, into
 * one token so that lines can be compared. Each test owns one Run in a using block, so its
 * processes and folder are removed even when an assertion throws. Printed text comes back through
 * Run.Lines or Run.Pages with white space folded, which is why the expected lines hold single
 * spaces.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static PrintKOT.Enums;

namespace PrintKOT.Tests
{
    public class PrintKOTTests
    {
        /// <summary>
        /// The dashed separators expected in printed KOT text (30 dashes) and bill text (40
        /// dashes).
        /// </summary>
        static readonly string Rule30 = new string('-', 30), Rule40 = new string('-', 40);
        // A KOT's closing line names the product: it is matched by its shape.
        const string Closing = "(ten dashes, a word, \" POS\", ten dashes)";

        /// <summary>
        /// Gives Closing for a line of ten dashes, word characters, " POS" and ten dashes, such as
        /// "----------Abc POS----------", and gives any other line back unchanged.
        /// </summary>
        static string Shape(string line)
        {
            return Regex.IsMatch(line, "^-{10}\\w+ POS-{10}$") ? Closing : line;
        }

        /// <summary>
        /// The first item key packs the name, comma-separated add-ons and an instruction, split by
        /// '|'; the tests expect them as "Paneer Tikka 2", "+Extra Cheese", "+Mint Chutney" and
        /// "*Less spicy". The comment is longer than the 32 characters per line, so it is expected
        /// on two lines.
        /// </summary>
        static KOT Kot(string printer = "Kitchen")
        {
            return new KOT
            {
                PrinterName = printer, CharPerLine = 32, FontSize = 9, TopPadding = 10, RName = "Spice Garden",
                OrderId = 1001, TableNumber = "5", DisplayTimeStamp = "14-12-2026 19:30", GapInBetween = 5, OrderSourcePosition = 1,
                Items = new Dictionary<string, string> { { "Paneer Tikka|Extra Cheese,Mint Chutney|Less spicy", "2" }, { "Butter Naan", "4" } },
                Comment = "Serve the starters first and pack the naan separately please",
            };
        }

        /// <summary>
        /// BillNumber stays the raw number and BillNumberDisplay prefixes "INV/": the printed line
        /// shows the display form, while the server's confirmation carries the raw number.
        /// </summary>
        static Bill NewBill(string number, string printer = "Counter")
        {
            return new Bill
            {
                PrinterName = printer, CharPerLine = 42, CharPerLineForMostImportant = 34, FontSize = 8, TopPadding = 10,
                HeaderLinesV2 = new List<PrintableBillText> { new PrintableBillText { Content = "Spice Garden", CharPerLine = 42, FontSize = 10, IsBold = true, Alignment = 1, IsVisible = true } },
                SubHeaderLines = new List<string> { "GSTIN 27ABCDE1234F1Z5" },
                TableNumber = "5", BillNumber = number, BillNumberDisplay = "INV/" + number, DisplayDate = "14-12-2026 20:15",
                Items = new List<OrderItem> { new OrderItem { Name = "Paneer Tikka", Quantity = 2, Price = 480, HSNCode = "996331" } },
                BillComponents = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Sub Total", "480"), new KeyValuePair<string, string>("GST 5%", "24") },
                GrandTotal = 504, FooterLines = new List<string> { "Thank you, visit again" },
            };
        }

        /// <summary>
        /// Three rows of one, two and three parts; only the title sets a size and alignment, and
        /// the other parts keep the Text defaults.
        /// </summary>
        static ThermalPrintContent Report(string printer = "Counter")
        {
            // Shorthand for a Text with only its content set.
            Func<string, Text> part = content => new Text { Content = content };
            return new ThermalPrintContent
            {
                PrinterName = printer, CharPerLine = 32, CharPerLineForMostImportant = 24, FontSize = 8, TopPadding = 10,
                Lines = new List<List<Text>>
                {
                    new List<Text> { new Text { Content = "Daily Sales", FontSize = FontSize.Large, TextAlignment = TextAlignment.Center } },
                    new List<Text> { part("Orders"), part("42") },
                    new List<Text> { part("Paneer Tikka"), part("12"), part("5760") },
                },
            };
        }

        /// <summary>
        /// Writes a 40 by 40 image of one colour in the given format and returns its path, so tests
        /// can compare copied bytes or look for that colour in a rendered page.
        /// </summary>
        static string Image(string path, ImageFormat format, Color color)
        {
            using (var bitmap = new Bitmap(40, 40))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(color);
                }
                bitmap.Save(path, format);
            }
            return path;
        }

        /// <summary>
        /// Counts the server output lines starting with "GET ", one for each poll the server
        /// answered.
        /// </summary>
        static int Polls(Run run)
        {
            return Regex.Matches(run.Server, "^GET ", RegexOptions.Multiline).Count;
        }

        /// <summary>
        /// With no settings file, the program asks for the restaurant id, the name, the logo path
        /// and the QR code path on standard input. The first two answers are kept as typed, and
        /// each image is copied into the program folder under a Logo_ or QRCode_ name that keeps
        /// its extension.
        /// </summary>
        [Fact]
        public void SetupAtFirstStartKeepsTheAnswersAndCopiesTheImages()
        {
            using (var run = new Run())
            {
                var logo = Image(Path.Combine(run.Jobs, "logo.png"), ImageFormat.Png, Color.Red);
                var qrCode = Image(Path.Combine(run.Jobs, "qr.jpg"), ImageFormat.Jpeg, Color.Blue);
                // Each answer ends with "\n"; the last one completes the QR code path.
                run.Start("7\nSpice Garden\n" + logo + "\n" + qrCode + "\n");
                // The settings file is read only after the console echoes the restaurant id.
                Run.Wait(() => run.Console.Contains("Restaurant Id : 7"), "the settings");

                var settings = File.ReadAllLines(Path.Combine(run.App, "settings.txt"));
                Assert.Equal(new[] { "7", "Spice Garden" }, settings.Take(2));
                Assert.Matches("^Logo_.+\\.png$", settings[2]);
                Assert.Matches("^QRCode_.+\\.jpg$", settings[3]);
                // The copies must match the source images byte for byte.
                Assert.Equal(File.ReadAllBytes(logo), File.ReadAllBytes(Path.Combine(run.App, settings[2])));
                Assert.Equal(File.ReadAllBytes(qrCode), File.ReadAllBytes(Path.Combine(run.App, settings[3])));
            }
        }

        [Fact]
        public void StartFromSavedSettingsListsPrintersAndDeletesTheOldLog()
        {
            using (var run = new Run())
            {
                run.Settings("7", "Spice Garden", "", "");
                // The path of the log from the given number of days back; the single "%d" and "%M"
                // specifiers drop leading zeros, so the third of March gives log-3-3.txt.
                Func<int, string> log = days => Path.Combine(run.App, string.Format("log-{0:%d}-{0:%M}.txt", DateTime.Now.AddDays(-days)));
                File.WriteAllText(log(2), "old");
                File.WriteAllText(log(1), "yesterday");
                run.Start();
                Run.Wait(() => run.Console.Contains("PRINTING SERVICE IS STARTING"), "the start");

                Assert.Contains("Setting file found in the system", run.Console);
                // Takes the text between the heading's row of asterisks and the next row of
                // asterisks, one printer per line.
                var printers = Regex.Match(run.Console, "All Installed Printers On This Computer\\s+\\*+\\n(.*?)\\*+", RegexOptions.Singleline)
                    .Groups[1].Value.Split('\n');
                Assert.Contains("Kitchen", printers);
                Assert.Contains("Counter", printers);
                // The log from two days back is deleted at start, while yesterday's is kept.
                Assert.False(File.Exists(log(2)));
                Assert.True(File.Exists(log(1)));
            }
        }

        [Fact]
        public void PollingSendsTheClientHeadersAndTheReturnedTimeStamp()
        {
            using (var run = new Run())
            {
                run.Settings("7", "Spice Garden");
                // An empty job for restaurant 7, so the server has an answer to give.
                run.Queue("7");
                run.Start();
                // Two polls are needed, because the second poll's path carries the timestamp that
                // the first answer returned.
                Run.Wait(() => Polls(run) >= 2, "two polls");

                // Each logged poll reads "GET path status TimeStamp n [headers]": group 1 is the
                // path, 2 the returned timestamp and 3 the headers.
                var polls = Regex.Matches(run.Server, "^GET (\\S+) 200 TimeStamp (\\d+) \\[(.*)\\]$", RegexOptions.Multiline);
                // For example, if the first answer returned 1700, the second poll's path ends in
                // "/1700".
                Assert.EndsWith("/" + polls[0].Groups[2].Value, polls[1].Groups[1].Value);
                var headers = polls[0].Groups[3].Value;
                Assert.Contains("-Client-Version: 1.0.0", headers);
                Assert.Contains("-Client-LongPollingEnabled: true", headers);
                // The installed printers header is a comma-separated list that ends at the next
                // ';'.
                var printers = Regex.Match(headers, "-Client-Installed-Printers: ([^;]*)").Groups[1].Value.Split(',');
                Assert.Contains("Kitchen", printers);
                Assert.Contains("Counter", printers);
            }
        }

        [Fact]
        public void KotPrintsTheOrder()
        {
            using (var run = new Run())
            {
                run.Settings("7", "Spice Garden");
                run.Queue("7", kots: new List<KOT> { Kot() });
                run.Start();

                // The comment is cut at exactly 32 characters, so "Serve the starters first and
                // pac" fills a line and the rest goes on the next one.
                Assert.Equal(new[]
                {
                    "---------- ORDER KOT -----------", "Spice Garden", "Order Id: 1001", "Date: 14-12-2026 19:30", "TABLE: 5",
                    "Item Name Qty", Rule30, "Paneer Tikka 2", "+Extra Cheese", "+Mint Chutney", "*Less spicy", "Butter Naan 4",
                    Rule30, "Comment:", "Serve the starters first and pac", "k the naan separately please", Closing,
                }, Run.Lines(run.Prints(1)[0]).Select(Shape));
            }
        }

        [Fact]
        public void BillPrintsAndIsConfirmed()
        {
            using (var run = new Run())
            {
                run.Settings("7", "Spice Garden");
                run.Queue("7", bills: new List<Bill> { NewBill("1001") });
                run.Start();

                // Each bill component prints as "name: value", and the grand total adds "Rs. " to
                // the number.
                Assert.Equal(new[]
                {
                    "Spice Garden", "Date: 14-12-2026 20:15", "Bill Number: INV/1001", "Table: 5", "GSTIN 27ABCDE1234F1Z5",
                    Rule40, "Name Qty Amount", Rule40, "Paneer Tikka 2 Rs.480", "HSN: 996331", Rule40,
                    "Sub Total: 480", "GST 5%: 24", Rule40, "GRAND TOTAL: Rs. 504", Rule40, "Thank you, visit again",
                }, Run.Lines(run.Prints(1)[0]));
                // The confirmation names the raw bill number, not the "INV/" form.
                Run.Wait(() => run.Confirmed.Contains("restaurant 7 bill 1001 printed"), "the confirmation");
            }
        }

        [Fact]
        public void ReportPrintsRowsOfOneTwoAndThreeParts()
        {
            // Spaces are removed from the printed lines before they are compared.
            using (var run = new Run())
            {
                run.Settings("7", "Spice Garden");
                run.Queue("7", reports: new List<ThermalPrintContent> { Report() });
                run.Start();

                // Parts of one row are drawn from the same x, so their letters interleave in the text.
                Assert.Equal(new[] { "DailySales", "Orders42", "PaneerTikka125760" },
                    Run.Lines(run.Prints(1)[0]).Select(line => line.Replace(" ", "")));
            }
        }

        /// <summary>
        /// One case each: an id that is not a number, a logo in a format other than jpg or png, and
        /// a logo path to no file.
        /// </summary>
        [Theory]
        [InlineData("seven", "", "correct format")]
        [InlineData("7", "logo.gif", "need to be jpg or png")]
        [InlineData("7", "missing.png", "is not valid")]
        public void SetupMistakeShowsItsErrorAndWritesNoSettings(string id, string logo, string error)
        {
            using (var run = new Run())
            {
                // An empty answer stays empty, and any other logo answer points into the Jobs
                // folder.
                var logoPath = logo == "" ? "" : Path.Combine(run.Jobs, logo);
                // Only the gif case writes an image; missing.png is never created.
                if (logo == "logo.gif")
                {
                    Image(logoPath, ImageFormat.Gif, Color.Red);
                }
                // The QR code answer is left empty.
                run.Start(id + "\nSpice Garden\n" + logoPath + "\n\n");
                Run.Wait(() => run.Console.Contains("Press 'q'"), "the quit prompt");

                Assert.Contains("Error encountered while adding the setting detail", run.Console);
                Assert.Contains(error, run.Console);
                Assert.False(File.Exists(Path.Combine(run.App, "settings.txt")));
                // After the error the program waits for 'q' and is still running a second later;
                // it must exit within ten seconds once 'q' is typed.
                Assert.False(run.Exited(1));
                run.Type("q");
                Assert.True(run.Exited(10));
            }
        }

        [Fact]
        public void PollingErrorsAreLoggedAndPollingGoesOn()
        {
            // With no server listening, each failed poll raises an error count and waits 5
            // seconds; reaching count 2 shows that polling went on.
            using (var run = new Run(withServer: false))
            {
                run.Settings("7", "Spice Garden");
                run.Start();
                Run.Wait(() => run.Console.Contains("error count number is 2"), "a second try");
                Assert.Contains("error count number is 1. We will retry to connect after 5 seconds", run.Console);
            }
            using (var run = new Run())
            {
                // The server has work only for restaurant 7, so a poll for 8 gets an unsuccessful
                // answer, and its text is expected in the log.
                run.Settings("8", "Spice Garden");
                run.Queue("7");
                run.Start();
                Run.Wait(() => run.Log.Contains("not success response from the api restaurant 8 is not served here"), "the answer in the log");
            }
        }

        [Fact]
        public void KotVariantsAndAMissingPrinter()
        {
            using (var run = new Run())
            {
                // A cancel KOT with no comment and no order source, whose set id is expected at
                // the end before the closing cancel line.
                var cancel = Kot();
                cancel.Type = KOTType.Cancel;
                cancel.Comment = null;
                cancel.OrderSourcePosition = 0;
                cancel.SetIdPosition = 2;
                cancel.SetId = 9;
                // An online order whose source is printed after its set id and again at the foot.
                // Its 35-character item name is expected split into its first 28 characters
                // followed by the quantity, then "ralarge" on the next line.
                var online = Kot();
                online.Comment = null;
                online.IsOnlineOrder = true;
                online.Source = "Web Order";
                online.OrderSourcePosition = 3;
                online.SetIdPosition = 1;
                online.SetId = 4;
                online.Items = new Dictionary<string, string> { { "Paneerbuttermasalaspecialextralarge", "1" } };
                var next = Kot();
                next.OrderId = 1002;
                run.Settings("7", "Spice Garden");
                // The KOT for the printer "Nowhere" fails, so only three jobs print; the last one
                // proves the list goes on after a failure.
                run.Queue("7", kots: new List<KOT> { cancel, online, Kot("Nowhere"), next });
                run.Start();
                var jobs = run.Prints(3);

                var cancelLine = "xxxxxxxxxx CANCEL KOT xxxxxxxxxx";
                var lines = Run.Lines(jobs[0]);
                Assert.Equal(cancelLine, lines[0]);
                // The cancel KOT ends with its items, a rule, the set id and the cancel line
                // again, and has no table line.
                Assert.Equal(new[] { "Butter Naan 4", Rule30, "Set Id : 9", cancelLine }, lines.Skip(lines.Count - 4));
                Assert.DoesNotContain("TABLE: 5", lines);

                lines = Run.Lines(jobs[1]);
                // Compared from the set id line on, since the lines above it are the usual
                // heading.
                Assert.Equal(new[] { "Set Id : 4", "Web Order", "Item Name Qty", Rule30, "Paneerbuttermasalaspecialext 1", "ralarge", Rule30, "Web Order", Closing },
                    lines.Skip(lines.IndexOf("Set Id : 4")).Select(Shape));

                Assert.Contains("Failed to print KOT at the printer Nowhere", run.Log);
                Assert.Contains("Order Id: 1002", Run.Lines(jobs[2]));
            }
        }

        /// <summary>
        /// Eighty items with the type, id and timestamp hidden, so each page is only the heading,
        /// its rule and the item lines.
        /// </summary>
        [Fact]
        public void LongKotGoesOnToASecondPageWhereTheFirstStopped()
        {
            using (var run = new Run())
            {
                var kot = new KOT
                {
                    PrinterName = "Kitchen", CharPerLine = 32, FontSize = 9, TopPadding = 10, HideKOTType = true, HideOrderId = true,
                    HideDisplayTimeStamp = true, Items = Enumerable.Range(1, 80).ToDictionary(i => "Item " + i.ToString("000"), i => "1"),
                };
                run.Settings("7", "Spice Garden");
                run.Queue("7", kots: new List<KOT> { kot });
                run.Start();
                var pages = Run.Pages(run.Prints(1)[0]);

                // Every line is one step high, so a page draws the lines up to the first whose step
                // crosses the bottom margin. (Lines low on the page are not visible under mono.)
                var step = (int)new Font(kot.FontName, kot.FontSize + 1, FontStyle.Bold).GetHeight() + 5;
                var bottom = new PrinterSettings { PrinterName = "Kitchen" }.DefaultPageSettings.PaperSize.Height - 20;
                var linesOnAPage = (bottom - kot.TopPadding) / step + 1;
                Assert.Equal(2, pages.Count);
                Assert.Equal("Item Name Qty", pages[0][0]);
                // Lines 0 and 1 are the heading and its rule, so line k is item k - 1.
                Assert.Equal("Item " + (linesOnAPage - 1).ToString("000") + " 1", pages[1][0]);
                Assert.Equal(Closing, Shape(pages[1].Last()));
                // No item may print twice across the two pages, so the second page picks up
                // exactly where the first stopped.
                var items = pages.SelectMany(page => page).Where(line => line.StartsWith("Item 0")).ToList();
                Assert.Equal(items.Distinct(), items);
            }
        }

        [Fact]
        public void BillDrawsTheLogoAndQrCode()
        {
            using (var run = new Run())
            {
                // Both images go into the program folder, where the settings file names them.
                Image(Path.Combine(run.App, "logo.png"), ImageFormat.Png, Color.Red);
                Image(Path.Combine(run.App, "qr.png"), ImageFormat.Png, Color.Blue);
                run.Settings("7", "Spice Garden", "logo.png", "qr.png");
                var bill = NewBill("1001");
                bill.PrintLogo = true;
                bill.LogoWidth = bill.LogoHeight = 60;
                bill.LogoLeftPosition = 100;
                bill.PrintQRCode = true;
                bill.QRCodeWidth = bill.QRCodeHeight = 80;
                bill.QRCodeLeftPosition = 90;
                bill.QRCodeTitle = "Scan to pay";
                // A bill of rules and the grand total whose QR code ends at the page bottom, so
                // that its title crosses it: the footer goes on to a second page.
                var low = NewBill("1002");
                low.HideDisplayDate = low.HideBillNumber = low.HideTableNumber = true;
                low.HeaderLinesV2 = null;
                low.SubHeaderLines = new List<string>();
                low.Items = new List<OrderItem>();
                low.BillComponents = new List<KeyValuePair<string, string>>();
                low.PrintQRCode = true;
                low.QRCodeWidth = 80;
                low.QRCodeTitle = "Scan to pay";
                // The height of a bold text line plus 5, and the grand total line, which uses a
                // font two points larger plus 10.
                var line = (int)new Font(low.FontName, low.FontSize, FontStyle.Bold).GetHeight() + 5;
                var total = (int)new Font(low.FontName, low.FontSize + 2, FontStyle.Bold).GetHeight() + 10;
                var bottom = new PrinterSettings { PrinterName = "Counter" }.DefaultPageSettings.PaperSize.Height - 20;
                // Five rules and the column heading lie above the QR code, which starts 10 lower.
                low.QRCodeHeight = bottom - (low.TopPadding + 6 * line + total) - 15;
                run.Queue("7", bills: new List<Bill> { bill, low });
                run.Start();
                var jobs = run.Prints(2);
                var job = jobs[0];
                var pages = Run.Pages(jobs[1]);
                Assert.Equal(2, pages.Count);
                // On the second page there is only the footer.
                Assert.Equal(new[] { "Thank you, visit again" }, pages[1]);

                Assert.Contains("Scan to pay", Run.Lines(job));
                // The first page is rendered at 30 dpi; a strongly red pixel shows that the logo
                // was drawn and a strongly blue one the QR code.
                using (var picture = Run.Picture(job))
                {
                    var colours = new HashSet<Color>();
                    for (int x = 0; x < picture.Width; x++)
                        for (int y = 0; y < picture.Height; y++)
                            colours.Add(picture.GetPixel(x, y));
                    Assert.Contains(colours, c => c.R > 200 && c.G < 60 && c.B < 60);
                    Assert.Contains(colours, c => c.B > 200 && c.R < 60 && c.G < 60);
                }
            }
        }

        [Fact]
        public void BillFailuresAreLoggedAndOnlyPrintedBillsConfirmed()
        {
            using (var run = new Run())
            {
                // The settings name a logo file that is not in the program folder.
                run.Settings("7", "Spice Garden", "Logo_gone.png", "");
                var printed = NewBill("2002");
                printed.PrintLogo = true;
                // Bill 2001 goes to a printer that does not exist; bill 2002 asks for the absent
                // logo but still prints.
                run.Queue("7", bills: new List<Bill> { NewBill("2001", "Nowhere"), printed });
                run.Start();

                Assert.Contains("Bill Number: INV/2002", Run.Lines(run.Prints(1)[0]));
                Run.Wait(() => run.Confirmed.Contains("bill 2002 printed"), "the confirmation");
                // Only the printed bill is confirmed.
                Assert.DoesNotContain("2001", run.Confirmed);
                Assert.Contains("Bill print failed for the printer Nowhere", run.Log);
                Assert.Contains("Logo is missing", run.Log);
            }
        }

        [Fact]
        public void ReportForAMissingPrinterIsLoggedAndPollingGoesOn()
        {
            using (var run = new Run())
            {
                run.Settings("7", "Spice Garden");
                run.Queue("7", reports: new List<ThermalPrintContent> { Report("Nowhere") });
                run.Start();

                // The failure is logged, with a message containing "PrintContent", and polling
                // goes on to a second poll.
                Run.Wait(() => run.Log.Contains("PrintContent"), "the error in the log");
                Run.Wait(() => Polls(run) >= 2, "the next poll");
            }
        }
    }
}
