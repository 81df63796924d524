// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit), which no package registry here
// serves. It holds only what Torbetor uses: the ShortUpDown number box of SchedulKey.xaml, a
// text box with up and down buttons whose Value stays within Minimum and Maximum.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class ShortUpDown : UserControl
    {
        private readonly TextBox m_Text = new TextBox { MinWidth = 32, VerticalContentAlignment = VerticalAlignment.Center };
        private short? m_Value;

        public short? Minimum { get; set; }
        public short? Maximum { get; set; }

        public short? Value
        {
            get { return m_Value; }
            set
            {
                m_Value = value.HasValue ? (short?)Math.Max(Minimum ?? short.MinValue, Math.Min(Maximum ?? short.MaxValue, value.Value)) : null;
                m_Text.Text = m_Value.HasValue ? m_Value.Value.ToString() : string.Empty;
            }
        }

        public ShortUpDown()
        {
            var butUp = new RepeatButton { Content = "\u25B2", FontSize = 6, Padding = new Thickness(2, 0, 2, 0) };
            var butDown = new RepeatButton { Content = "\u25BC", FontSize = 6, Padding = new Thickness(2, 0, 2, 0) };
            butUp.Click += (s, e) => Value = (short)Math.Min(short.MaxValue, (Value ?? 0) + 1);
            butDown.Click += (s, e) => Value = (short)Math.Max(short.MinValue, (Value ?? 0) - 1);
            m_Text.LostFocus += (s, e) =>
            {
                short typed;
                Value = short.TryParse(m_Text.Text, out typed) ? typed : Value;
            };

            var buttons = new UniformGrid { Columns = 1 };
            buttons.Children.Add(butUp);
            buttons.Children.Add(butDown);
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Right);
            panel.Children.Add(buttons);
            panel.Children.Add(m_Text);
            Content = panel;
        }
    }
}
