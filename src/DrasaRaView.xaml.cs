using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;

namespace DalviTra
{
    /// <summary>
    /// DrasaRaView.xaml 的交互逻辑
    /// </summary>
    public partial class DrasaRaView : UserControl
    {
        public DrasaRaView()
        {
            InitializeComponent();
            // This shares the DrasaRaVM singleton with DrasaRaInputView, so both bind to one
            // state.
            this.DataContext = DrasaRaVM.Instance;
        }
    }
}
