/*
 * Groups the enums for font size, KOT kind and text alignment.
 */
namespace PrintKOT
{
    public class Enums
    {
        public enum FontSize { Normal, Large, Small }
        public enum KOTType { Added, Cancel }
        public enum TextAlignment { Left, Center, Right }
    }
}
