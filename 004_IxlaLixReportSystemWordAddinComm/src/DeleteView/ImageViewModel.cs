/*
 * Holds the image string for binding; only the constructor sets it and no change notification is
 * raised, so it stays fixed for the view's life.
 */
using GalaSoft.MvvmLight;
namespace IxlaLix.ReportSystem.WordAddinCommon.DeleteView
{
    public class ImageViewModel : ViewModelBase
    {
        /// <summary>
        /// 图片字符串
        /// </summary>
        public string ImgStr { get; private set; }

        public ImageViewModel(string img)
        {
            this.ImgStr = img;
        }
    }
}
