/*
 * Defines an attached property that lets a binding put a single Table into a WPF FlowDocument.
 * Setting the value triggers the callback, which removes all of the document's blocks and adds the
 * new table, or leaves the document empty when the value is null.
 */
using System.Windows;

namespace Lic3Conf.Helper
{ // Fügt einem FDoc Table hinzu
  // MVVM http://stackoverflow.com/questions/1412478/how-to-make-use-of-the-flowdocument-class-when-using-the-mvvm-pattern
    public class FlowDocument : DependencyObject
    {
        /// <summary>
        /// Registered under the name Content; the callback acts only when the target is a
        /// FlowDocument, so on any other object the value is stored but has no visible effect.
        /// </summary>
        public static readonly DependencyProperty ContentTableProperty =
            DependencyProperty.RegisterAttached("Content",
            typeof(System.Windows.Documents.Table), typeof(FlowDocument),
            new FrameworkPropertyMetadata
            {
                PropertyChangedCallback = delegate(DependencyObject obj, DependencyPropertyChangedEventArgs e)
                {
                    System.Windows.Documents.FlowDocument fdoc = obj as System.Windows.Documents.FlowDocument;
                    if (fdoc != null)
                    {
                        var newValue = GetContent(fdoc);
                        fdoc.Blocks.Clear();
                        if (newValue != null)
                            fdoc.Blocks.Add(newValue);
                    }
                }
            });
        public static System.Windows.Documents.Table GetContent(DependencyObject obj)
        {
            return (System.Windows.Documents.Table)obj.GetValue(ContentTableProperty);
        }
        public static void SetContent(DependencyObject obj, System.Windows.Documents.Table value)
        {
            obj.SetValue(ContentTableProperty, value);
        }
    }
}
