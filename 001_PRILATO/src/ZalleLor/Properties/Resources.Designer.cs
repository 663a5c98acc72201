// Strongly typed access to the add-in's resources: the ribbon buttons' images (Properties/Images, blank
// placeholders), in the form the designer writes.
namespace ZalleLor.Properties
{
    internal class Resources
    {
        private static global::System.Drawing.Bitmap GetImage(string name)
        {
            // GDI+ reads the stream for the bitmap's lifetime, so it stays open.
            return new global::System.Drawing.Bitmap(typeof(Resources).Assembly.GetManifestResourceStream(
                "ZalleLor.Properties.Images." + name + ".png"));
        }

        internal static global::System.Drawing.Bitmap Send => GetImage("Send");
        internal static global::System.Drawing.Bitmap Connect => GetImage("Connect");
    }
}
