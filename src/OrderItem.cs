/*
 * Describes one billed item with its name, quantity, price, discount text and HSN code.
 */
namespace PrintKOT
{
    public class OrderItem
    {
        public string Name { get; set; }
        public int Quantity { get; set; }
        public double Price { get; set; }
        public string DiscountText { get; set; }
        public string HSNCode { get; set; }
    }
}
