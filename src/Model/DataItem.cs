/*
 * Holds one title string, set once through the constructor; the private setter makes it read-only
 * outside the class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Torbetor.Model
{
    /// <summary>
    /// 基本常规数据类
    /// </summary>
    public class DataItem
    {
        public DataItem(string title)
        {
            this.Title = title;
        }
        
        public string Title { get; private set; }
    }
}
