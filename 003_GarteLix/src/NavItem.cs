/*
 * A templated WPF control that serves as a navigation entry. When clicked, it either becomes the
 * selected entry and loads its Url into an assigned Frame, or, with no Frame, opens the Url
 * through Process.Start. Every constructed instance is added to a static list, and selecting one
 * clears IsSelected on all the others, so at most one instance in the process stays selected.
 * Navigation runs from the IsSelected change callback, and again when TargetFrame is assigned to
 * an item that is already selected, so either property may be set first.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using Microsoft.Win32;

namespace GarteLix
{
    public class NavItem : Control
    {
        /// <summary>
        /// Holds every NavItem constructed. Entries are added in the constructor and read by
        /// OnIsSelectedChanged to deselect the others.
        /// </summary>
        static List<NavItem> Instances;
        static NavItem()
        {
            Instances = new List<NavItem>();
            // Only TargetFrame and IsSelected have callbacks that act; the Text, Icon and
            // MouseOverIcon callbacks have empty bodies.
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(NavItem), new UIPropertyMetadata(null, new PropertyChangedCallback(OnTextChanged)));
            UrlProperty = DependencyProperty.Register("Url", typeof(string), typeof(NavItem), new UIPropertyMetadata(null));
            TargetFrameProperty = DependencyProperty.Register("TargetFrame", typeof(Frame), typeof(NavItem), new UIPropertyMetadata(null, new PropertyChangedCallback(OnTargetFrameChanged)));
            IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(NavItem), new UIPropertyMetadata(null, new PropertyChangedCallback(OnIconChanged)));
            MouseOverIconProperty = DependencyProperty.Register("MouseOverIcon", typeof(ImageSource), typeof(NavItem), new UIPropertyMetadata(null, new PropertyChangedCallback(OnMouseOverIconChanged)));
            IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(NavItem), new UIPropertyMetadata(false, new PropertyChangedCallback(OnIsSelectedChanged)));
            IsHighlightProperty = DependencyProperty.Register("IsHighlight", typeof(bool), typeof(NavItem), new UIPropertyMetadata(false));

            // Makes the control take its default style keyed by NavItem, whose template must
            // supply the RootGrid part.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NavItem), new FrameworkPropertyMetadata(typeof(NavItem)));
        }
        public NavItem()
        {
            Instances.Add(this);
        }

        public override void OnApplyTemplate()
        {
            Grid LayoutRoot;
            // The template must contain a Grid named RootGrid; if it is absent, FindName returns
            // null and attaching the handler throws.
            LayoutRoot = (Grid)Template.FindName("RootGrid", this);
            LayoutRoot.MouseLeftButtonDown += new MouseButtonEventHandler(RootGrid_MouseLeftButtonDown);

            base.OnApplyTemplate();
        }

        void RootGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking an unselected item that has a Frame selects it, which navigates through
            // OnIsSelectedChanged; clicking an already selected item does nothing. With no Frame
            // but a Url, the Url goes to Process.Start, and a failed launch is ignored.
            if (!IsSelected && TargetFrame != null)
            {
                IsSelected = true;
            }
            else if (TargetFrame == null && Url != null)
            {
                try
                {
                    Process.Start(Url);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Url must be an absolute URI, because new Uri(string) throws otherwise. After navigation
        /// starts, the most recent back-stack entry is removed when one exists, so the frame's back
        /// history does not grow with each selection.
        /// </summary>
        void Navigate()
        {
            if (TargetFrame != null && Url != null)
            {
                TargetFrame.Navigate(new Uri(Url));
                if (TargetFrame.CanGoBack)
                {
                    TargetFrame.RemoveBackEntry();
                }
            }
        }


        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public static readonly DependencyProperty TextProperty;
        private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }
        public static readonly DependencyProperty UrlProperty;

        public Frame TargetFrame
        {
            get { return (Frame)GetValue(TargetFrameProperty); }
            set { SetValue(TargetFrameProperty, value); }
        }
        public static readonly DependencyProperty TargetFrameProperty;
        private static void OnTargetFrameChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Handles the case where IsSelected became true before any Frame was set, so
            // navigation happens as soon as a Frame is assigned.
            var item = sender as NavItem;
            if (item.IsSelected)
            {
                item.Navigate();
            }
        }

        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
        public static readonly DependencyProperty IconProperty;
        private static void OnIconChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {

        }
        public ImageSource MouseOverIcon
        {
            get { return (ImageSource)GetValue(MouseOverIconProperty); }
            set { SetValue(MouseOverIconProperty, value); }
        }
        public static readonly DependencyProperty MouseOverIconProperty;
        private static void OnMouseOverIconChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {

        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        public static readonly DependencyProperty IsSelectedProperty;
        private static void OnIsSelectedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var item = sender as NavItem;
            // Only a change to true acts. Deselected items do nothing here, so the IsSelected =
            // false writes below end without any further navigation.
            if ((bool)e.NewValue)
            {
                //导航
                item.Navigate();

                //取消其他控件被选中的状态
                foreach (var navItem in Instances)
                {
                    if (navItem != item)
                        navItem.IsSelected = false;
                }
            }
        }

        public bool IsHighlight
        {
            get { return (bool)GetValue(IsHighlightProperty); }
            set { SetValue(IsHighlightProperty, value); }
        }
        public static readonly DependencyProperty IsHighlightProperty;
    }
}
