namespace XBRLKernel
{
    /// <summary>
    /// One contributing concept of a summation check, with its arc weight and the item found for
    /// it in the checked context (Item stays null when the instance has none).
    /// </summary>
    public class ContItem
    {
        public Element Concept { get; set; }

        public Item Item { get; set; }

        public decimal Weight { get; set; }

        public string ContextRefName { get; set; }
    }
}
