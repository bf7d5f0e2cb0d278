/*
 * One styled run of printable text: its content plus bold, font size and alignment settings.
 */
using static PrintKOT.Enums;

namespace PrintKOT
{
    public class Text
    {
        public string Content { get; set; }

        public bool IsBold { get; set; }

        public FontSize FontSize { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public Text()
        {

        }
    }
}
