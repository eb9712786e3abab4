// Made from Resources/ with Debian's aapt, as the Android build makes it:
//   aapt package -m -J OUT -M Properties/AndroidManifest.xml -S RES -I framework-res.apk
// (RES holding the layouts under their lower-case names); the ids are aapt's.
namespace MilaVan.Droid
{
    public partial class Resource
    {
        public partial class Layout
        {
            public const int Tabbar = 0x7f020000;
            public const int Toolbar = 0x7f020001;
        }
    }
}
