/*
 * Partial code-behind for a window that shows two caller-supplied failure messages in its text
 * blocks and closes when its cancel button is clicked; the update window opens it with ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace Torbetor
{
    public partial class CopyFailed 
    {
        public CopyFailed()
        {
            this.InitializeComponent();

        }

        /// <summary>
        /// The first string goes to the upper message block and the second to the lower; callers
        /// here pass an empty second message.
        /// </summary>
        public CopyFailed(string sFailMsg1, string sFailMsg2)
        {
            InitializeComponent();
            this.txtMessage_Copy.Text = sFailMsg1;
            this.txtMessage_Copy1.Text = sFailMsg2;
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
