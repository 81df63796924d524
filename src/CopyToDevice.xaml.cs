using System.Windows;
using System.Windows.Controls;


namespace Torbetor
{
    /// <summary>
    /// Interaction logic for CopyToDevice.xaml
    /// </summary>
    public partial class CopyToDevice : Window
    {        
        public CopyToDevice()
        {
            InitializeComponent();
           
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void butProceed_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            CopyingWnd oDlg = new CopyingWnd();
            // This dialog is already closing, so the progress window gets its owner instead.
            oDlg.Owner = Owner;
            if (oDlg.ShowDialog() == true)
            {

                // Only success from the progress window reports true.
                this.DialogResult = true;
            }
        }
     
    }
}
