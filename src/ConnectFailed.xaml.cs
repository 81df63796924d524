/*
 * Code-behind for a WPF window. The constructor builds the controls declared in the window's XAML,
 * and the window has click handlers for two buttons.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Torbetor
{
    public partial class ConnectFailed : Window
    {
        public ConnectFailed()
        {
            InitializeComponent();
        }

        private void butFunction_Click(object sender, RoutedEventArgs e)
        {

        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
