// Stand-in for GifImageLib's GifImage (a renderer of animated GIFs): ZalleLor's progress window names it
// in XAML and sets only its Visibility, so it is a plain Image with no animation.
using System.Windows.Controls;

namespace GifImageLib
{
    public class GifImage : Image
    {
    }
}
