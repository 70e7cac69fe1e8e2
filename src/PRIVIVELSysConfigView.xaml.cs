/*
 * Activation code entry view bound to the PRIVIVELSysConfigVM singleton. It filters the text typed
 * into its text box.
 */
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace DalviTra
{
    /// <summary>
    /// Interaction logic for PRIVIVELSysConfigView.xaml
    /// </summary>
    public partial class PRIVIVELSysConfigView : UserControl
    {
        public PRIVIVELSysConfigView()
        {
            this.InitializeComponent();
            this.DataContext = PRIVIVELSysConfigVM.Instance;
        }
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //只支持输入数字
            var reg = new Regex(@"[^0-9.-]+");
            // Input is rejected if it holds any character other than a digit, '.' or '-'. For
            // example, "7" passes, while "a" or "7a" is blocked.
            e.Handled = reg.IsMatch(e.Text);
        }
    }
}
