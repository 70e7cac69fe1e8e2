/*
 * Input fields that show a red message under the box. TextHintModel holds the entered text and the
 * message, and both controls wrap their inner box with HintLayout and bind to whatever
 * TextHintModel is their DataContext. The password field cannot bind Password, so it copies typed
 * text into the model, and it copies the model back into the box when a LoginEvents.LoginCommand
 * message carries it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using GalaSoft.MvvmLight;

namespace DalviTra
{
    /// <summary>
    /// 带提示的输入模型：Text 为输入内容，Alert 为提示
    /// </summary>
    public class TextHintModel : ObservableObject
    {
        private string _text = "";
        public string Text
        {
            get { return _text; }
            set { Set(ref _text, value); }
        }

        private string _alert;
        /// <summary>
        /// 提示：设置后非空即显示
        /// </summary>
        public string Alert
        {
            get { return _alert; }
            set
            {
                Set(ref _alert, value);
                // Recomputed on every set, not only when Alert changes, so setting the same
                // message again re-shows an alert that AlertDelay has hidden.
                ShowAlert = !string.IsNullOrEmpty(value);
            }
        }

        private bool _showAlert;
        public bool ShowAlert
        {
            get { return _showAlert; }
            set { Set(ref _showAlert, value); }
        }

        /// <summary>
        /// 显示提示，ms 毫秒后隐藏
        /// </summary>
        public void AlertDelay(string msg, int ms)
        {
            Alert = msg;
            // Only ShowAlert is cleared; Alert keeps its text. Each call starts its own timer. For
            // example, with ms = 3000 and two calls 1000 ms apart, the second message is hidden at
            // 3000 ms by the first call's timer.
            TimerHelper.Deley(ms, () => ShowAlert = false);
        }
    }

    /// <summary>
    /// 文本框，DataContext 为 TextHintModel：编辑 Text，下方显示 Alert
    /// </summary>
    public class TextBoxWithHint : ContentControl
    {
        private readonly TextBox box = new TextBox();

        public TextBoxWithHint()
        {
            // PropertyChanged pushes every keystroke to the model, instead of TextBox's default of
            // updating when focus is lost.
            box.SetBinding(TextBox.TextProperty, new Binding("Text") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            Content = HintLayout.Wrap(box);
        }

        /// <summary>
        /// Hides UIElement.IsFocused with the inner box's state. A caller holding this control as a
        /// base type still gets the wrapper's own value.
        /// </summary>
        public new bool IsFocused => box.IsFocused;

        public new bool Focus() => box.Focus();
    }

    /// <summary>
    /// 密码框，DataContext 为 TextHintModel：输入写入 Text；LoginEvents.LoginCommand 把模型的 Text 填回框内
    /// </summary>
    public class PasswordBoxWithHint : ContentControl
    {
        private readonly PasswordBox box = new PasswordBox();

        public PasswordBoxWithHint()
        {
            // PasswordBox.Password is not a dependency property, so the model is fed from this
            // event. A password set by the LoginCommand handler below comes back through here with
            // the same value.
            box.PasswordChanged += (sender, e) =>
            {
                if (DataContext is TextHintModel model)
                    model.Text = box.Password;
            };
            MessengerHelper.Register(this, LoginEvents.LoginCommand, msg =>
            {
                // Every registered password box takes the carried model's Text, whether or not
                // that model is its own DataContext.
                if (msg.Param is TextHintModel model)
                    box.Password = model.Text;
            });
            Content = HintLayout.Wrap(box);
        }

        public new bool IsFocused => box.IsFocused;

        public new bool Focus() => box.Focus();
    }

    /// <summary>
    /// 带标题的下拉框
    /// </summary>
    public class ComboBoxWithHeader : ComboBox
    {
    }

    internal static class HintLayout
    {
        /// <summary>
        /// 输入框在上，Alert 在下（ShowAlert 时显示）
        /// </summary>
        internal static StackPanel Wrap(Control box)
        {
            TextBlock alert = new TextBlock { Foreground = Brushes.Red };
            alert.SetBinding(TextBlock.TextProperty, new Binding("Alert"));
            // False maps to Collapsed, so a hidden alert takes no space in the panel.
            alert.SetBinding(UIElement.VisibilityProperty, new Binding("ShowAlert") { Converter = new BooleanToVisibilityConverter() });
            StackPanel panel = new StackPanel();
            panel.Children.Add(box);
            panel.Children.Add(alert);
            return panel;
        }
    }
}
