/*
 * Converts System.Drawing images to and from OLE picture objects by calling protected static
 * AxHost helpers from a subclass that has only a private constructor.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IxlaLix.ReportSystem.WordAddinCommon;

public class ImageConverter : AxHost
{
    private ImageConverter() : base(null) { }

    public static stdole.Picture ImageToIPicture(Image image)
    {
        return (stdole.Picture)AxHost.GetIPictureDispFromPicture(image);
    }

    public static Image IPictureToImage(stdole.StdPicture picture)
    {
        return AxHost.GetPictureFromIPicture(picture);
    }
}
