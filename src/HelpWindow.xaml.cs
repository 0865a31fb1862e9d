using System.Windows;

namespace SpookyChrono
{
    /// <summary>
    /// The help panel docked at the right of the settings dialog.
    /// </summary>
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            InitializeComponent();
        }
    }
}
