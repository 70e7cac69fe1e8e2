/*
 * Shows the container view bound to the shared DrasaRaContainerVM singleton. It turns the global
 * window press-move flag on while a mouse button is held inside the control and clears it on
 * release.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace DalviTra
{
    /// <summary>
    /// DrasaRaContainerView.xaml 的交互逻辑
    /// </summary>
    public partial class DrasaRaContainerView : UserControl
    {
        public DrasaRaContainerView()
        {
            InitializeComponent();
            this.DataContext = DrasaRaContainerVM.Instance;
        }

        private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            PrepareGlobalParams.IsEnableWindowPressMove = true;
        }

        private void UserControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            PrepareGlobalParams.IsEnableWindowPressMove = false;
        }
    }
}
