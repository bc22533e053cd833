/*
 * Lets the user set up two triggers, A and B, each watching one of four chart channels, and choose
 * how the two combine. The constructor fills the channel pickers, localizes the condition lists,
 * then restores the last settings from the INI store. Picking a channel copies that channel's
 * coefficient, unit and range into the labels. On OK the grad counts are validated, empty fields
 * get defaults, and the values are copied into the static trSelect state with the trigger flags
 * cleared, then written back to the INI store. ViewportManager, in the same file, keeps an
 * auto-ranged Y axis from shrinking.
 */
using Microsoft.Win32;
using Servo.WPF.Comnunication;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using Abt.Controls.SciChart.Model.DataSeries;

namespace Servo.WPF
{
    /// <summary>
    /// TriggerSetting.xaml 的交互逻辑
    /// </summary>
    public partial class TriggerSetting : Window
    {
        /// <summary>
        /// Name of the declaring type, TriggerSetting, used as the prefix of language keys and of
        /// INI keys such as TriggerSetting.cmbtrObject1.
        /// </summary>
        string className = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private CH_Select ch1, ch2, ch3, ch4;
        /// <summary>
        /// Channels in picker order: item i (1 to 4) of cmbtrObject1 or cmbtrObject2 maps to
        /// listCh[i - 1], because item 0 of those pickers is the NULL entry.
        /// </summary>
        private List<CH_Select> listCh;
        /// <summary>
        /// Localized condition texts; an item's position in this list is the index stored in
        /// triggerPara.trCondition.
        /// </summary>
        public static List<string> ListTrCondition;
        /// <summary>
        /// Localized combine modes; an item's position is the value stored in
        /// trSelect.trCondSelect: 0 NULL, 1 condition A, 2 condition B, 3 A and B, 4 A or B.
        /// </summary>
        public static List<string> ListtrCondSelect;
        public TriggerSetting(CH_Select ch1, CH_Select ch2, CH_Select ch3, CH_Select ch4)
        {
            InitializeComponent();
            listCh = new List<CH_Select>() { ch1, ch2, ch3, ch4 };
            this.ch1 = ch1;
            this.ch2 = ch2;
            this.ch3 = ch3;
            this.ch4 = ch4;

            // Both object pickers share one list, so index 0 is NULL and indices 1 to 4 follow the
            // constructor's channel order.
            List<string> temp1 = new List<string>() { "NULL", ch1.name, ch2.name, ch3.name, ch4.name };
            cmbtrObject1.ItemsSource = temp1;
            cmbtrObject2.ItemsSource = temp1;
            // The condition pickers get their items here, before TrSettingInit assigns their saved
            // indices.
            OnSetLanguage();
            TrSettingInit();
            Closing += TriggerSetting_Closing;
        }

        private void TriggerSetting_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (System.Windows.Application.Current.MainWindow as MainWindow).Focus();
        }

        /// <summary>
        /// Because this field has the same name as its type, trSelect.triggerA below reaches the
        /// static field, the same one written as WPF.trSelect.triggerA elsewhere.
        /// </summary>
        private trSelect trSelect = new trSelect();
        /// <summary>
        /// Rebuilds and rebinds the localized condition lists, and can run again after the language
        /// changes. The three selected indices are saved before the item lists are replaced and put
        /// back afterwards.
        /// </summary>
        public void OnSetLanguage()
        {
            LanguageHelper.SetLanguage(this.GridTrigger.Children, className);
            ListTrCondition = new List<string>() { "Trigger at rising edge", "Trigger at falling edge", "Trigger above level", "Trigger below level" };
            ListtrCondSelect = new List<string>() { "NULL", "Meeting condition A", "Meeting condition B", "Meeting conditions A&&B", "Meeting conditions A||B" };
            int temp = this.cmbtrCondition1.SelectedIndex;
            int temp1 = this.cmbtrCondition2.SelectedIndex;
            int temp2 = this.cmbtrCondSelect.SelectedIndex;
            this.Title = LanguageHelper.GetText(className + ".TriggerSetting");
            LanguageHelper.SetLanguage(ListTrCondition, className);
            LanguageHelper.SetLanguage(ListtrCondSelect, className);
            this.cmbtrCondition1.ItemsSource = ListTrCondition;
            this.cmbtrCondition2.ItemsSource = ListTrCondition;
            this.cmbtrCondSelect.ItemsSource = ListtrCondSelect;
            this.cmbtrCondition1.SelectedIndex = temp;
            this.cmbtrCondition2.SelectedIndex = temp1;
            this.cmbtrCondSelect.SelectedIndex = temp2;
            // A GradCount of 0 means no value has been accepted yet (OK only stores even values of
            // 2 or more), so the box keeps the text it already has.
            this.tbGradCount1.Text = trSelect.triggerA.GradCount == 0 ? tbGradCount1.Text : trSelect.triggerA.GradCount.ToString();
            this.tbGradCount2.Text = trSelect.triggerB.GradCount == 0 ? tbGradCount2.Text : trSelect.triggerB.GradCount.ToString();
        }

        private void TrSettingInit()
        {
            this.cmbtrObject1.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbtrObject1.Name));
            this.cmbtrObject2.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbtrObject2.Name));
            this.cmbtrCondition1.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbtrCondition1.Name));
            this.cmbtrCondition2.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbtrCondition2.Name));
            this.tbtrLevel1.Text = Common.ToDouble(Ini.Read(className + "." + tbtrLevel1.Name)).ToString();
            this.tbtrLevel2.Text = Common.ToDouble(Ini.Read(className + "." + tbtrLevel2.Name)).ToString();
            this.cmbtrCondSelect.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbtrCondSelect.Name));
            this.lblCoefficient1.Content = Common.ToDouble(Ini.Read(className + "." + lblCoefficient1.Name)).ToString();
            this.lblCoefficient2.Content = Common.ToDouble(Ini.Read(className + "." + lblCoefficient2.Name)).ToString();
            this.lbltrMax1.Content = Common.ToDouble(Ini.Read(className + "." + lbltrMax1.Name)).ToString();
            this.lbltrMax2.Content = Common.ToDouble(Ini.Read(className + "." + lbltrMax2.Name)).ToString();
            this.lbltrMin1.Content = Common.ToDouble(Ini.Read(className + "." + lbltrMin1.Name)).ToString();
            this.lbltrMin2.Content = Common.ToDouble(Ini.Read(className + "." + lbltrMin2.Name)).ToString();

            // An object picker with no selection (-1) falls back to 0, the NULL entry.
            this.cmbtrObject1.SelectedIndex = this.cmbtrObject1.SelectedIndex == -1 ? 0 : this.cmbtrObject1.SelectedIndex;
            this.cmbtrObject2.SelectedIndex = this.cmbtrObject2.SelectedIndex == -1 ? 0 : this.cmbtrObject2.SelectedIndex;

            // Called directly with null event args to refill the coefficient, min and max labels
            // from the chosen channel. For channels 1 to 4 this replaces the label values just
            // read from the INI store; for NULL the INI values stay.
            this.TrObject_SelectionChanged(this.cmbtrObject1, null);
            this.TrObject_SelectionChanged(this.cmbtrObject2, null);
            // The shared trigger state gets the picker indices now, before OK is pressed.
            WPF.trSelect.triggerA.indexTrObject = this.cmbtrObject1.SelectedIndex;
            WPF.trSelect.triggerB.indexTrObject = this.cmbtrObject2.SelectedIndex;
        }

        /// <summary>
        /// Validates both grad counts, fills defaults into empty fields, copies both triggers and
        /// the combine mode into trSelect, then saves the settings to the INI store.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // TryParse leaves 0 for text that is not a number, and the check below rejects 0.
            int a = 0;
            int.TryParse(tbGradCount1.Text, out a);
            int b = 0;
            int.TryParse(tbGradCount2.Text, out b);
            // A grad count must be even and at least 2: 4 passes, 3 fails the parity test, and 0
            // or -2 fail the minimum.
            if (a % 2 != 0 || a < 2)
            {
                System.Windows.MessageBox.Show(MsgTip.PositiveEven);
                return;
            }
            if (b % 2 != 0 || b < 2)
            {
                System.Windows.MessageBox.Show(MsgTip.PositiveEven);
                return;
            }
            // Close returns and the method keeps going; the controls still hold their values, so
            // the rest of the method reads them.
            this.Close();
            // Unset fields get defaults before they are copied: picker index 0, level 0,
            // coefficient 1.00, min 0 and max 65535.
            this.cmbtrObject1.SelectedIndex = this.cmbtrObject1.SelectedIndex == -1 ? 0 : this.cmbtrObject1.SelectedIndex;
            this.cmbtrCondition1.SelectedIndex = this.cmbtrCondition1.SelectedIndex == -1 ? 0 : this.cmbtrCondition1.SelectedIndex;
            this.tbtrLevel1.Text = this.tbtrLevel1.Text == "" ? "0" : this.tbtrLevel1.Text;
            this.lblCoefficient1.Content = this.lblCoefficient1.Content.ToString() == "" ? "1.00" : this.lblCoefficient1.Content.ToString();
            this.lbltrMin1.Content = this.lbltrMin1.Content.ToString() == "" ? "0" : this.lbltrMin1.Content.ToString();
            this.lbltrMax1.Content = this.lbltrMax1.Content.ToString() == "" ? "65535" : this.lbltrMax1.Content.ToString();

            this.cmbtrObject2.SelectedIndex = this.cmbtrObject2.SelectedIndex == -1 ? 0 : this.cmbtrObject2.SelectedIndex;
            this.cmbtrCondition2.SelectedIndex = this.cmbtrCondition2.SelectedIndex == -1 ? 0 : this.cmbtrCondition2.SelectedIndex;
            this.tbtrLevel2.Text = this.tbtrLevel2.Text == "" ? "0" : this.tbtrLevel2.Text;
            this.lblCoefficient2.Content = this.lblCoefficient2.Content.ToString() == "" ? "1.00" : this.lblCoefficient2.Content.ToString();
            this.lbltrMin2.Content = this.lbltrMin2.Content.ToString() == "" ? "0" : this.lbltrMin2.Content.ToString();
            this.lbltrMax2.Content = this.lbltrMax2.Content.ToString() == "" ? "65535" : this.lbltrMax2.Content.ToString();

            // The combine mode defaults to 0, the NULL entry, when nothing is selected.
            this.cmbtrCondSelect.SelectedIndex = this.cmbtrCondSelect.SelectedIndex == -1 ? 0 : this.cmbtrCondSelect.SelectedIndex;
            WPF.trSelect.trCondSelect = this.cmbtrCondSelect.SelectedIndex;

            WPF.trSelect.triggerA.indexTrObject = this.cmbtrObject1.SelectedIndex;
            // SelectedValue is the chosen channel name, or the NULL text for index 0; the picker
            // was defaulted above so a selection exists.
            WPF.trSelect.triggerA.trObject = this.cmbtrObject1.SelectedValue.ToString();
            WPF.trSelect.triggerA.trCondition = this.cmbtrCondition1.SelectedIndex;
            // The coefficient is stored as the label text, which includes the unit added by
            // TrObject_SelectionChanged.
            WPF.trSelect.triggerA.trCoefficient = this.lblCoefficient1.Content.ToString();
            WPF.trSelect.triggerA.trLevel = Common.ToDouble(this.tbtrLevel1.Text);
            WPF.trSelect.triggerA.trMin = Common.ToDouble(this.lbltrMin1.Content);
            WPF.trSelect.triggerA.trMax = Common.ToDouble(this.lbltrMax1.Content);
            WPF.trSelect.triggerA.GradCount = Common.ToInt(tbGradCount1.Text);
            // The triggered flags, triggeredIndex and tooltiped are cleared so the new settings
            // start from an untriggered state.
            WPF.trSelect.triggerA.Triggered = false;
            WPF.trSelect.triggerA.triggeredIndex = default(double);
            WPF.trSelect.tooltiped = false;
            WPF.trSelect.triggerA.Triggered = false;
            WPF.trSelect.triggerB.Triggered = false;

            WPF.trSelect.triggerB.indexTrObject = this.cmbtrObject2.SelectedIndex;
            WPF.trSelect.triggerB.trObject = this.cmbtrObject2.SelectedValue.ToString();
            WPF.trSelect.triggerB.trCondition = this.cmbtrCondition2.SelectedIndex;
            WPF.trSelect.triggerB.trCoefficient = this.lblCoefficient2.Content.ToString();
            WPF.trSelect.triggerB.trLevel = Common.ToDouble(this.tbtrLevel2.Text);
            WPF.trSelect.triggerB.trMin = Common.ToDouble(this.lbltrMin2.Content);
            WPF.trSelect.triggerB.trMax = Common.ToDouble(this.lbltrMax2.Content);
            WPF.trSelect.triggerB.GradCount = Common.ToInt(tbGradCount2.Text);
            WPF.trSelect.triggerB.Triggered = false;
            WPF.trSelect.triggerB.triggeredIndex = default(double);

            // Saves under the same keys TrSettingInit reads; the grad counts are not saved here.
            Ini.Write(className + "." + cmbtrObject1.Name, cmbtrObject1.SelectedIndex.ToString());
            Ini.Write(className + "." + cmbtrCondition1.Name, cmbtrCondition1.SelectedIndex.ToString());
            Ini.Write(className + "." + cmbtrObject2.Name, cmbtrObject2.SelectedIndex.ToString());
            Ini.Write(className + "." + cmbtrCondition2.Name, cmbtrCondition2.SelectedIndex.ToString());
            Ini.Write(className + "." + tbtrLevel1.Name, tbtrLevel1.Text);
            Ini.Write(className + "." + tbtrLevel2.Name, tbtrLevel2.Text);
            Ini.Write(className + "." + cmbtrCondSelect.Name, cmbtrCondSelect.SelectedIndex.ToString());
            Ini.Write(className + "." + lblCoefficient1.Name, lblCoefficient1.Content.ToString());
            Ini.Write(className + "." + lblCoefficient2.Name, lblCoefficient2.Content.ToString());
            Ini.Write(className + "." + lbltrMax1.Name, lbltrMax1.Content.ToString());
            Ini.Write(className + "." + lbltrMax2.Name, lbltrMax2.Content.ToString());
            Ini.Write(className + "." + lbltrMin1.Name, lbltrMin1.Content.ToString());
            Ini.Write(className + "." + lbltrMin2.Name, lbltrMin2.Content.ToString());
        }

        /// <summary>
        /// Closes without copying levels, conditions or the combine mode. The object indices may
        /// already be in trSelect from TrSettingInit or from changing the pickers.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shared by both object pickers, and also called from TrSettingInit with null args. Index
        /// 1 to 4 maps to listCh[i - 1], so index 2 fills the labels from the second channel. Index
        /// 0 (NULL), or no selected item, leaves the labels and trSelect unchanged.
        /// </summary>
        private void TrObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbo = sender as ComboBox;
            int i = cbo.SelectedIndex;
            if (cbo.SelectedItem != null)
            {
                switch (i)
                {
                    case 0:
                        break;
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                        if (cbo == cmbtrObject1)
                        {
                            WPF.trSelect.triggerA.indexTrObject = i;
                            cbo.SelectedIndex = i;
                            // The channel's coefficient and unit are joined by string
                            // concatenation into one label text.
                            lblCoefficient1.Content = listCh[i - 1].coefficient + listCh[i - 1].unit;
                            lbltrMin1.Content = listCh[i - 1].min;
                            lbltrMax1.Content = listCh[i - 1].max;
                        }
                        if (cbo == cmbtrObject2)
                        {
                            WPF.trSelect.triggerB.indexTrObject = i;
                            cbo.SelectedIndex = i;
                            lblCoefficient2.Content = listCh[i - 1].coefficient + listCh[i - 1].unit;
                            lbltrMin2.Content = listCh[i - 1].min;
                            lbltrMax2.Content = listCh[i - 1].max;
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// One trigger's settings as copied from the dialog, plus the runtime fields Triggered and
    /// triggeredIndex, which OK resets to false and 0.
    /// </summary>
    public class triggerPara
    {
        public String trObject { get; set; }
        public int trCondition { get; set; }
        public double trLevel { get; set; }
        public String trCoefficient { get; set; }
        /// <summary>
        /// Nullable, so a missing channel limit can be held as null rather than a number.
        /// </summary>
        public double? trMin { get; set; }
        public double? trMax { get; set; }
        public int indexTrObject { get; set; }

        public bool Triggered { get; set; }
        public double triggeredIndex { get; set; }

        /// <summary>
        /// Even and at least 2 once OK has accepted it; 0 until then.
        /// </summary>
        public int GradCount { get; set; }
    }


    /// <summary>
    /// Static fields hold both triggers and the combine mode, so every dialog instance and any
    /// other reader share one state.
    /// </summary>
    public class trSelect
    {
        public static triggerPara triggerA = new triggerPara();
        public static triggerPara triggerB = new triggerPara();
        public static bool tooltiped = false;
        public static bool IsTriggeredCondSelect = false;
        /// <summary>
        /// Position in ListtrCondSelect; 0 is NULL.
        /// </summary>
        public static int trCondSelect;
        public static double preTrVal = 0;
        public static double currentTriggeredIndex = 0;
    }

    /// <summary>
    /// Lets auto-ranging widen the Y range but never narrow it while the axis AutoRange is Always.
    /// </summary>
    public class ViewportManager : DefaultViewportManager
    {
        #region Overrides

        private DoubleRange _lastYRange;

        /// <summary>
        /// The X range is passed through from the base manager unchanged.
        /// </summary>
        protected override IRange OnCalculateNewXRange(Abt.Controls.SciChart.Visuals.Axes.IAxis xAxis)
        {
            var temp = base.OnCalculateNewXRange(xAxis);
            return temp;
        }

        /// <summary>
        /// The first call only records the range. After that, with AutoRange Always, the max can
        /// only rise and the min only fall: a last range of [-5, 10] and a new range of [-2, 8]
        /// give [-5, 10], while a new range of [-8, 12] gives [-8, 12]. In other AutoRange modes
        /// the new range is returned as it is and becomes the reference.
        /// </summary>
        protected override IRange OnCalculateNewYRange(Abt.Controls.SciChart.Visuals.Axes.IAxis yAxis, RenderPassInfo renderPassInfo)
        {
            // The cast needs the base manager to return a DoubleRange.
            var newYRange = (DoubleRange)base.OnCalculateNewYRange(yAxis, renderPassInfo);

            if (_lastYRange == null)
            {
                _lastYRange = newYRange;
                return newYRange;
            }

            if (newYRange.Max < _lastYRange.Max && yAxis.AutoRange == Abt.Controls.SciChart.Visuals.Axes.AutoRange.Always)
                newYRange.Max = _lastYRange.Max;


            if (newYRange.Min > _lastYRange.Min && yAxis.AutoRange == Abt.Controls.SciChart.Visuals.Axes.AutoRange.Always)
                newYRange.Min = _lastYRange.Min;

            // The widened range is kept as the reference for the next render pass.
            _lastYRange = newYRange;
            return newYRange;
        }

        #endregion
    }
}
