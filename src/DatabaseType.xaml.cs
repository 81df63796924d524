/*
 * Asks the user to choose a library kind. Confirming sets DialogResult true and records whether
 * radProLibrary was checked, which IsProLibrary exposes; Cancel sets DialogResult false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.IO.Ports;

namespace Torbetor
{
    public partial class DatabaseType : Window
    {
        public DatabaseType()
        {

            this.InitializeComponent();

        }

        bool m_bProLibrary;
        public bool IsProLibrary =>m_bProLibrary; 

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void butFunction_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            // An unset IsChecked (null) converts to false.
            m_bProLibrary = Convert.ToBoolean(radProLibrary.IsChecked);
            this.Close();
        }
    }



}
