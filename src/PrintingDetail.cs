/*
 * Holds the printer and layout settings that KOT and Bill inherit, such as the target printer,
 * line width, paper width, font and padding.
 */
namespace PrintKOT
{
    public class PrintingDetail
    {
        public string PrinterName { get; set; }
        public int CharPerLine { get; set; }
        public int CharPerLineForMostImportant { get; set; }
        public int PrintRollPaperWidth { get; set; }
        public int FontSize { get; set; }
        public int TopPadding { get; set; }
        public bool DebugMode { get; set; }
        public string RestaurantName { get; set; }
        public string FontName { get; set; }
        public PrintingDetail()
        {
            // Gives a monospaced default that stays in place unless the property is set
            // afterwards.
            FontName = "Courier New";
        }
    }
}
