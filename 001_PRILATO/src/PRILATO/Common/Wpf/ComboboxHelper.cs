/*
 * Attached properties that keep a ComboBox's ShowWatermark flag in step with its selection.
 * Setting Watermark runs WatermarkChanged, which recomputes the flag and, the first time for each
 * box (tracked by Initialized), hooks SelectionChanged, Loaded and Unloaded. From then on every
 * selection change sets ShowWatermark to whether SelectedItem is null. Unloaded detaches the
 * selection handler and Loaded re-attaches it, so a box that returns to the visual tree resumes
 * tracking with a fresh value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace PRILATO.Common.Wpf
{
    /// <summary>
    /// combobox扩展,用来实现水印
    /// </summary>
    public class ComboboxHelper
    {
       #region 属性

        /// <summary>
        /// 用来绑定Combobox的水印属性.
        /// 只要在xaml里绑定了这个属性,告诉系统用这个属性值来当做水印.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached("Watermark", typeof(string), typeof(ComboboxHelper), new UIPropertyMetadata(null, WatermarkChanged));

        /// <summary>
        /// 水印是否已经被初始化
        /// 如果已经初始化了,我们就不用重复初始化啦
        /// </summary>
        public static readonly DependencyProperty InitializedProperty = DependencyProperty.RegisterAttached("Initialized", typeof(bool), typeof(ComboboxHelper), new UIPropertyMetadata(false));

        /// <summary>
        /// 用来控制是否显示水印
        /// </summary>
        public static readonly DependencyProperty ShowWatermarkProperty = DependencyProperty.RegisterAttached("ShowWatermark", typeof(bool), typeof(ComboboxHelper), new UIPropertyMetadata(false));

        #region 设置&获取

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetWatermark(DependencyObject obj)
        {
            return (string)obj.GetValue(WatermarkProperty);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetWatermark(DependencyObject obj, string value)
        {
            obj.SetValue(WatermarkProperty, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetInitialized(DependencyObject obj)
        {
            return (bool)obj.GetValue(InitializedProperty);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetInitialized(DependencyObject obj, bool value)
        {
            obj.SetValue(InitializedProperty, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetShowWatermark(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowWatermarkProperty);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetShowWatermark(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowWatermarkProperty, value);
        }

        #endregion

        #endregion

        #region 自己的方法

        /// <summary>
        /// 当设置了水印依赖属性之后这个事件就会触发啦
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WatermarkChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ComboBox box = obj as ComboBox;
            // Runs on every Watermark change, not only the first, so the flag matches the current
            // selection at that moment.
            CheckShowWatermark(box);

            // Initialized stops a second Watermark assignment from subscribing the handlers again,
            // which would make each of them fire once per extra subscription.
            if (!GetInitialized(obj))
            {
                box.SelectionChanged += new SelectionChangedEventHandler(Box_SelectionChanged);
                box.Unloaded += new RoutedEventHandler(box_Unloaded);
                box.Loaded += new RoutedEventHandler(box_Loaded);
                SetInitialized(obj, true);
            }
        }

        /// <summary>
        /// 当被选择的内容发生变化的时候,判断是否需要显示水印.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Box_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox box = sender as ComboBox;
            CheckShowWatermark(box);
        }

        /// <summary>
        /// 检查是否可以显示水印
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CheckShowWatermark(ComboBox box)
        {
            // True only while nothing is selected, so an empty box or one whose SelectedItem is
            // cleared to null shows the watermark, and selecting any item hides it.
            box.SetValue(ShowWatermarkProperty, box.SelectedItem == null);
        }

        /// <summary>
        /// 当combobox移除的时候.
        /// 注销改变依赖关系的函数.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void box_Unloaded(object sender, RoutedEventArgs e)
        {
            ComboBox box = sender as ComboBox;
            // Only the selection handler is removed, while Loaded and Unloaded stay hooked so
            // box_Loaded can restore it. Removing with a new delegate works because delegates for
            // the same static method compare equal.
            box.SelectionChanged -= new SelectionChangedEventHandler(Box_SelectionChanged);
        }

        /// <summary>
        /// 当combobox重新加载的时候,重新注册选择变化的函数.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void box_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox box = sender as ComboBox;
            // Removing before adding keeps exactly one subscription. Loaded can fire while the
            // handler added in WatermarkChanged is still attached, for example on the first load
            // after Watermark is set.
            box.SelectionChanged -= new SelectionChangedEventHandler(Box_SelectionChanged);
            box.SelectionChanged += new SelectionChangedEventHandler(Box_SelectionChanged);
            // Recomputes the flag because the selection may have changed while the handler was
            // detached.
            CheckShowWatermark(box);
        }

        #endregion

    }
}
