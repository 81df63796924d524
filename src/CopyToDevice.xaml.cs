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
            CopyingWnd oDlg = new CopyingWnd();
            // The progress window gets this dialog's owner.
            oDlg.Owner = Owner;
            if (oDlg.ShowDialog() == true)
            {

                // Only success from the progress window reports true; setting it closes this dialog.
                this.DialogResult = true;
            }
            else
                this.Close();
        }
     
    }
}
