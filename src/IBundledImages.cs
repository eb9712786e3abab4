namespace MilaVan
{
    /// <summary>Whether an image file ships with the app, which each platform knows its own way.</summary>
    public interface IBundledImages
    {
        bool Contains(string fileName);
    }
}
