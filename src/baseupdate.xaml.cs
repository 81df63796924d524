/*
 * Base dialog for the update screens. Both buttons only close the window, and their handlers are
 * virtual so subclasses such as FindNewUpdate can replace them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Torbetor.Update;


namespace Torbetor
{
    public partial class BaseUpdate : Window
    {
        #region 构造函数,字段

        #endregion
        #region 构造函数

        public BaseUpdate()
        {
            InitializeComponent();
        }

        public virtual void butFunction_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public virtual void butCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
