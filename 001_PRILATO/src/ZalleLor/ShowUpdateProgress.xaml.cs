using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using System.IO;
using Path = System.IO.Path;
using System.Threading;
using GifImageLib;
using PRILATO.Common.Utils;

namespace ZalleLor
{
    /// <summary>
    /// ShowUpdateProgress.xaml 的交互逻辑
    /// </summary>
    public partial class ShowUpdateProgress : Window
    {
    }
}
