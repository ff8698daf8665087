using System.IO;
using System.Windows;
using System.Windows.Controls;
using Path = System.IO.Path;

namespace ELBELIA.Alta.Views.TemplateSelectors
{
    /// <summary>
    /// The diagnostics page contains items that are either image tiles with a file name or two column lists.
    /// </summary>
    public class DiagnosticsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ThreeColumnList { get; set; }

        public DataTemplate TwoColumnList { get; set; }

        public DataTemplate TwoColumnAction { get; set; }

        /// <summary>
        /// Expects the item to be a file path string; any other item type throws on the cast.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var filePath = (string)item;
            var extension = Path.GetExtension(filePath);
            // Only an existing file with the exact lowercase ".jpg" extension gets the image
            // template; everything else gets TwoColumnAction.
            return File.Exists(filePath) && extension == ".jpg" ? ThreeColumnList : TwoColumnAction;
        }
    }
}
