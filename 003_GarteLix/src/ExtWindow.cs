/*
 * A Window base class that takes its style from a shared resource and adds bindable properties: a
 * free-form Header and separate visibility switches for the minimize, maximize and close buttons.
 * Subclasses such as CareUs and PdfToExcelWindow inherit these, and the style's template can bind
 * to them.
 */
using System;
using System.Windows;

namespace GarteLix
{
    public class ExtWindow : Window
    {
        /// <summary>
        /// Takes the application's DefaultWindowStyle (ExtWindowStyle.xaml, merged into the
        /// application resources) as its style.
        /// </summary>
        public ExtWindow()
        {
            // A resource reference is resolved at run time rather than copied once. If the
            // resource is replaced, the window picks up the new style. If the key is missing, the
            // default Window style stays in place.
            SetResourceReference(StyleProperty, "DefaultWindowStyle");
        }

        #region 依赖属性

        /// <summary>
        /// The default is null, so no header content is shown until a subclass or its XAML sets
        /// one.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(Object), typeof(ExtWindow), new PropertyMetadata(null));
        public Object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Each of the three caption-button visibilities defaults to Visible, so a subclass sets
        /// one to Collapsed or Hidden only to remove that button.
        /// </summary>
        public static readonly DependencyProperty MinBtnVisibilityProperty = DependencyProperty.Register("MinBtnVisibility", typeof(Visibility), typeof(ExtWindow), new PropertyMetadata(Visibility.Visible));
        public Visibility MinBtnVisibility
        {
            get { return (Visibility)GetValue(MinBtnVisibilityProperty); }
            set { SetValue(MinBtnVisibilityProperty, value); }
        }

        public static readonly DependencyProperty MaxBtnVisibilityProperty = DependencyProperty.Register("MaxBtnVisibility", typeof(Visibility), typeof(ExtWindow), new PropertyMetadata(Visibility.Visible));
        public Visibility MaxBtnVisibility
        {
            get { return (Visibility)GetValue(MaxBtnVisibilityProperty); }
            set { SetValue(MaxBtnVisibilityProperty, value); }
        }

        public static readonly DependencyProperty CloseBtnVisibilityProperty = DependencyProperty.Register("CloseBtnVisibility", typeof(Visibility), typeof(ExtWindow), new PropertyMetadata(Visibility.Visible));
        public Visibility CloseBtnVisibility
        {
            get { return (Visibility)GetValue(CloseBtnVisibilityProperty); }
            set { SetValue(CloseBtnVisibilityProperty, value); }
        }

        #endregion 依赖属性

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate(); 
        }
    }
}
