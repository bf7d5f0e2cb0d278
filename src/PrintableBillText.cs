/*
 * Describes one formatted bill header line with its own width, font size, weight, alignment,
 * padding and visibility.
 */
namespace PrintKOT
{
    public class PrintableBillText
    {
        public string Content { get; set; }
        public int CharPerLine { get; set; }
        public int FontSize { get; set; }
        public bool IsBold { get; set; }
        public int Alignment { get; set; }
        public int BottomPadding { get; set; }
        public bool IsVisible { get; set; }
    }
}
