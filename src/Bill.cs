/*
 * Holds the data for printing a bill. It extends the printer settings inherited from
 * PrintingDetail with logo and QR code placement, header and footer text, table, bill number and
 * date, line items and totals. It only carries values and does no printing itself.
 */
using System.Collections.Generic;

namespace PrintKOT
{
    public class Bill:PrintingDetail
    {
        public bool PrintLogo { get; set; }
        public float LogoHeight { get; set; }
        public float LogoWidth { get; set; }
        public float LogoLeftPosition { get; set; }
        public float LogoTopPosition { get; set; }

        public List<PrintableBillText> HeaderLinesV2 { get; set; }
        public List<string> SubHeaderLines { get; set; }

        public string TableNumber { get; set; }
        public bool HideTableNumber { get; set; }
        public string BillNumber { get; set; }
        public string BillNumberDisplay { get; set; }
        public bool HideBillNumber { get; set; }
        public string DisplayDate { get; set; }
        public bool HideDisplayDate { get; set; }
        public List<OrderItem> Items { get; set; }
        /// <summary>
        /// Kept as a list of pairs rather than a dictionary, so labels may repeat and their order
        /// is kept.
        /// </summary>
        public List<KeyValuePair<string, string>> BillComponents { get; set; }
        public double GrandTotal { get; set; }

        public List<string> FooterLines { get; set; }

        public bool PrintQRCode { get; set; }
        public float QRCodeHeight { get; set; }
        public float QRCodeWidth { get; set; }
        public float QRCodeLeftPosition { get; set; }
        public string QRCodeTitle { get; set; }
    }
}
