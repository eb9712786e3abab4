namespace MilaVan.Utility
{
    /// <summary>A subscription as the store lists it.</summary>
    public class InAppProduct
    {
        public string ProductIdentifier { get; set; }
        public string Price { get; set; }
    }
}
