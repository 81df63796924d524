using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Torbetor.Common;
using Torbetor.Model;
using System.Windows.Forms;



namespace Torbetor
{
    /// <summary>
    /// SchedulTask.xaml 的交互逻辑
    /// </summary>
    public partial class SchedulTask : Window
    {
       
        /// <summary>
        ///记录添加的按键
        /// </summary>
        private SchedulKey[] m_SchedulKey = new SchedulKey[30];  //有30个试图
        private StackPanel m_SchedulPanel = new StackPanel();     //试图显示面板


        //构造函数
        public SchedulTask()
        {
            InitializeComponent();

            //先清空StackPanel中的所有子对象
            m_SchedulPanel.Children.Clear();

            //初始化添加按键项
            for (int i = 0; i < 30; i++)
            {
                m_SchedulKey[i] = new SchedulKey();
                m_SchedulKey[i].Margin = new Thickness(0, 10, 0, 0);
                // Fixed at 30 slots. The Tag holds " 1" to " 30" with a leading space.
                m_SchedulKey[i].Tag = " " + (i + 1).ToString();
                m_SchedulPanel.Children.Add(m_SchedulKey[i]);
            }
            this.scrollPanel.Content = m_SchedulPanel;

            int nCnt = 0;
            // 设置当前计划任务
            foreach (var schedul in ConstValue.CurrentLocator.Main.AppConfigs.Schedules.Schdules)
            {
                // Saved schedules beyond the 30th are not shown. On Save they are dropped, because
                // the whole collection is replaced.
                if (nCnt < 30)
                {
                    m_SchedulKey[nCnt++].InitSchedule(schedul);
                }
           }

        }

        //保存事件
        private void butSave_Click(object sender, RoutedEventArgs e)
        {
		 
            //临时保存的keyset
            SchduleCollection Schedules = new SchduleCollection();


            //保存项目标签
            foreach (SchedulKey item in m_SchedulKey)
            {
                // Only selected slots that have a key set are kept. DC12V items need no control
                // code; any other type needs a non-empty ControlCode.
                if (item.IsSelected == true)
                {
                    SchduleItem schdule = item.GetValue();
					
                    if (schdule != null)
                    {
                        if (null != schdule.keySetInfo)
                        {
                            if (schdule.keySetInfo.CommProtal == ControlType.DC12V)
                            {
                                Schedules.Schdules.Add(schdule);
                            }
                            else if (schdule.keySetInfo.ControlCode.Length > 0)  //IR
                                Schedules.Schdules.Add(schdule);

                        }

                    }

                }
            }

            // The qualifying slots replace the existing schedules; when none qualifies, the list
            // is emptied.
            // Clear raises a reset on the old collection for anything still bound to it before
            // the new instance replaces it.
            ConstValue.CurrentLocator.Main.AppConfigs.Schedules.Schdules.Clear();
            ConstValue.CurrentLocator.Main.AppConfigs.Schedules.Schdules = new System.Collections.ObjectModel.ObservableCollection<Torbetor.Model.SchduleItem>(Schedules.Schdules);


            string filePath = System.Windows.Forms.Application.StartupPath + "./dat/Torbetor.ksf";
            // The whole AppConfigs is written to Torbetor.ksf on every Save, even when the
            // schedules are unchanged.
            Torbetor.Common.BinarySerialize.Serialize(ConstValue.CurrentLocator.Main.AppConfigs, filePath);

            this.Close();

        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

       
    }
}
