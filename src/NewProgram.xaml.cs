/*
 * Shows the firmware version and the master or extension role taken from the shared main view
 * model, and on Windows builds at version 6.2 or later it replaces the item template of both key
 * lists with one built in code. Its buttons open modal dialogs for copying and scheduling, read
 * the controller clock over the serial protocol, and save settings. Saving writes the full
 * configuration to the program's own settings file, then writes a trimmed copy holding only this
 * keypad's keys to a .ksf file the user picks. Everything goes through
 * ConstValue.CurrentLocator.Main, and the open window is kept in ConstValue.g_newProgramWnd.
 */
using System.Windows;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Controls;
using Torbetor.Common;
using Torbetor.ViewModel;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using Torbetor.Protocol;
using System;
using Torbetor.Model;

namespace Torbetor
{
    /// <summary>
    /// Interaction logic for NewProgram.xaml
    /// </summary>
    public partial class NewProgram
    {
        public NewProgram()
        {
            // The locator's window model is refreshed before the XAML is loaded, and again after
            // each save.
            ConstValue.CurrentLocator.NewProgramWnd.RefreshStatus();
            InitializeComponent();
            // A static reference lets other code reach the open window; each new instance
            // overwrites it.
            ConstValue.g_newProgramWnd = this;
            
            // On older platforms both lists keep the item template they already have, since
            // DoDataBinding is skipped.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT &&
                Environment.OSVersion.Version >= new Version(6, 2))
            {
                DoDataBinding();
            }


            string FirmWareVerA = string.Empty;
            // A null version also passes this test because null differs from string.Empty, and
            // concatenating null then prints nothing after the label.
            if (ConstValue.CurrentLocator.Main.FirmWareVerA != string.Empty)
            {
                FirmWareVerA = ConstValue.CurrentLocator.Main.FirmWareVerA;
            }

            txtVersion.Text = "Firmware Version: " + FirmWareVerA;
            // When no COM connection is open, the status text keeps whatever the XAML gave it.
            if (ConstValue.CurrentLocator.Main.bIsConnectCom)
            {
                if (ConstValue.CurrentLocator.Main.bIsMaster)
                {
                    txtDevStatu.Text = "Device Status: Master Keypad";
                }
                else
                {
                    txtDevStatu.Text = "Device Status: Extension Keypad";
                }
            } 
        }
          
        private void butCopyToDevice_Click(object sender, RoutedEventArgs e)
        { 
            // ShowDialog returns a nullable bool, so only true closes this window; false or null
            // leaves it open.
            bool? isok = new CopyToDevice {Owner = this}.ShowDialog(); 
            if (isok ?? false) Close();
        }

        private void butSaveToComputer_Click(object sender, RoutedEventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Title = "Save to Computer"; //文件打开框的题目
                dialog.RestoreDirectory = true; //控制对话框在关闭之前是否恢复当前目录
                dialog.Filter = "Key Settings File (*.ksf) | *.ksf"; //文件类型下拉列表的内容，| 前的是提示文字，之后的是文件名
                dialog.ValidateNames = true;
                // The WinForms dialog result is compared with the WinForms DialogResult, not the
                // WPF one.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Any existing target file is deleted first.
                    if (System.IO.File.Exists(dialog.FileName))
                        System.IO.File.Delete(dialog.FileName);

                    // Drops the entries for the other keypad from a copy that is saved to the file;
                    // the program keeps them. A master removes keys 7 to 12; an extension removes
                    // keys 1 to 6.
                    TorbetorConfig config = new TorbetorConfig { Schedules = ConstValue.CurrentLocator.Main.AppConfigs.Schedules };
                    // The new collection holds the same AllKeyDetails objects, so removing from it
                    // leaves the program's list unchanged. Schedules is assigned by reference, not
                    // copied.
                    config.KeySets.CurKeySets = new System.Collections.ObjectModel.ObservableCollection<AllKeyDetails>(ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets);
                    // The -1 is only a starting value; both branches replace it.
                    int iFirstRemovedKey = -1;
                    if (ConstValue.CurrentLocator.Main.bIsMaster)
                    {
                        iFirstRemovedKey = 7;
                    }
                    else
                    {
                        iFirstRemovedKey = 1;
                    }

                    // For a master, j runs from 7 to 12; if the entry at index 3 has KeyName 9, it
                    // is removed and i steps back, so the entry that moved into index 3 is checked
                    // next.
                    for (int i = 0; i < config.KeySets.CurKeySets.Count;i++ )
                    {
                        for (int j = iFirstRemovedKey; j <= iFirstRemovedKey + 5; j++)
                        {
                            if (config.KeySets.CurKeySets[i].KeyName == j)
                            {
                                config.KeySets.CurKeySets.RemoveAt(i);
                                i--;
                                // One match is enough, so the inner scan stops once the entry is
                                // removed.
                                break; 
                            }
                        }
                    }

                    // Records in the saved copy whether it came from a master keypad.
                    config.bIsMasterSaveLocal = ConstValue.CurrentLocator.Main.bIsMaster;
                    string strCfgFileName = System.Windows.Forms.Application.StartupPath + "./dat/Torbetor.ksf";
                    //先保存全部设置到程序的文件里，然后把副本保存到外部文件
                    BinarySerialize.Serialize(ConstValue.CurrentLocator.Main.AppConfigs, strCfgFileName);
                    // The trimmed copy goes to the chosen file, after the full set has been
                    // written above.
                    BinarySerialize.Serialize(config, dialog.FileName);
                    ConstValue.CurrentLocator.NewProgramWnd.RefreshStatus();
                }
            }
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void butScheduling_Click(object sender, RoutedEventArgs e)
        {
            // Opens the scheduling dialog modally; its result is ignored.
            new SchedulTask {Owner = this}.ShowDialog(); 
        }

        private void DoDataBinding()
        {
            XNamespace win= "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            // Builds the XAML for a DataTemplate with one CheckBox per key item. The caption binds
            // to Title, and IsChecked binds one way from Selected, so clicking doesn't write back
            // to the item. The click sends the item itself as the parameter to
            // NewProgramWnd.CmdKeyPressed on the Locator resource.
            XElement xml = new XElement(win + "DataTemplate",
                            new XAttribute("xmlns", "http://schemas.microsoft.com/winfx/2006/xaml/presentation"),
                            new XElement(win+ "CheckBox",
                                         new XAttribute("Content", "{Binding Title}"),
                                         new XAttribute("HorizontalAlignment", "Left"),
                                         new XAttribute("IsChecked", "{Binding Selected, Mode=OneWay}"),
                                         new XAttribute("Style", "{DynamicResource CheckBoxStyle_Key}"),
                                         new XAttribute("Width", "55"),
                                         new XAttribute("FontSize", "29.333"),
                                         new XAttribute("Height", "55"),
                                         new XAttribute("SnapsToDevicePixels", "true"),
                                         new XAttribute("CommandParameter", "{Binding}"),
                                         new XAttribute("Command","{Binding NewProgramWnd.CmdKeyPressed, Mode=OneWay, Source={StaticResource Locator}}"),
                                         new XAttribute("Margin", "0,0,4,6")                                       
                                        )
                            );
              
                XmlReader xmlReader = xml.CreateReader();
                // The as cast gives null if the parsed object is not a DataTemplate; one template
                // instance is shared by both lists.
                DataTemplate dataTemplateRadio = XamlReader.Load(xmlReader) as DataTemplate;
                lstKeyBoard.ItemTemplate = dataTemplateRadio;
                lstKeyBoard1.ItemTemplate = dataTemplateRadio;
        }

        private void butReadCurTime_Click(object sender, RoutedEventArgs e)
        { 
             string CurTime = string.Empty; 
             try
             {
                // If the read throws, the exception goes to debug output and the label shows the
                // prefix with an empty time.
                CurTime = SerialProtocol.ReadCurrentTime();
             }
             catch (Exception ex)
             {
                Debug.WriteLine(ex.ToString());
             }
             txtCurTime.Text = "CTL3 Time: " + CurTime;  
        }
    }
}
