/*
 * Creates the window's view model, sets it as DataContext and shows the machine code from its
 * initial license in RichTextBoxCode.
 */
using System.Windows;

namespace LicenseManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            LicenseManagerViewModel viewModel = new();
            DataContext = viewModel;
            RichTextBoxCode.AppendText(viewModel.license.uuid);
        }

    }
}
