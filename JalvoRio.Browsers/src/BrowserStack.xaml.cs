using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using CefSharp;

namespace JalvoRio.Browsers
{
    /// <summary>
    /// Interaction logic for BrowserStack.xaml
    /// Effectively an IDE designer container for a web browser view stack.
    /// </summary>
    public partial class BrowserStack : UserControl
    {
        /// <summary>
        /// Each stack owns a new model; BrowserWindow reads it back by casting DataContext.
        /// </summary>
        public BrowserStack()
        {
            InitializeComponent();
            this.DataContext = new BrowserStackModel();
        }

        private void ContentControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // Logging only; focus is not moved.
            Trace.TraceInformation("Web View got focus");
        }
    }
}
