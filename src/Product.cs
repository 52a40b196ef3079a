namespace wcfProductPrice
{
    /// <summary>
    /// Entity row for the Products set, holding an id, name and info text.
    /// </summary>
    public class Product
    {
        public int ProductID { get; set; }
        public string ProductName { get; set; }
        public string ProductInfo { get; set; }
    }
}
