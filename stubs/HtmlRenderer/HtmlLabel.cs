// Stand-in for HtmlRenderer.WPF's HtmlLabel (a renderer): shows the text of the HTML it is given,
// one line a block element, with no styles or layout.
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace TheArtOfDev.HtmlRenderer.WPF
{
    public class HtmlLabel : ContentControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(HtmlLabel), new PropertyMetadata(null, OnTextChanged));

        /// <summary>The HTML shown.</summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var html = (string)e.NewValue ?? "";
            var text = Regex.Replace(html, @"<\s*(br|/p|/div|/li|/tr)[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            ((HtmlLabel)d).Content = new TextBlock { Text = text.Trim('\n'), TextWrapping = TextWrapping.Wrap };
        }
    }
}
