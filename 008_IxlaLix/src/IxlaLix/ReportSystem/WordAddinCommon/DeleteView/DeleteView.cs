using System.Linq;
using System.Windows.Controls;

namespace IxlaLix.ReportSystem.WordAddinCommon.DeleteView
{
    /// <summary>
    /// The deleted-comments pane's WPF content (hosted by DeleteViewHolder): one line per comment
    /// the document records as deleted (DeteleViewInfo), its date and text.
    /// </summary>
    public class DeleteView : UserControl
    {
        private readonly ListBox list = new ListBox();

        public DeleteView()
        {
            Content = list;
        }

        public void ShowDeles(DeteleViewInfo info, NetOffice.WordApi.Document wordDoc)
        {
            list.ItemsSource = info == null ? null : info.DeteleViews.Select(d => d.DateStr + "  " + d.Content).ToList();
        }
    }
}
