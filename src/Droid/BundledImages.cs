using System.IO;
using Xamarin.Forms;

[assembly: Dependency(typeof(MilaVan.Droid.BundledImages))]
namespace MilaVan.Droid
{
    /// <summary>The app's images are its drawables, named as the file without its extension.</summary>
    public class BundledImages : IBundledImages
    {
        public bool Contains(string fileName)
        {
            var context = Android.App.Application.Context;
            return context.Resources.GetIdentifier(Path.GetFileNameWithoutExtension(fileName), "drawable", context.PackageName) != 0;
        }
    }
}
