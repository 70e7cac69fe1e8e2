/*
 * Login input view bound to the DrasaRaVM singleton. It moves keyboard focus between the account
 * and password fields each time a TabKeyEvent message arrives, and it handles the unlock slider
 * captcha. InitElementList fixes the focus order and registers the message handler. That handler
 * uses IsElementFocused to find the current element and ElementFocus to move to the next one. The
 * slider and mouse handlers set and clear the shared window press-move flag around a drag.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DalviTra
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public partial class DrasaRaInputView : UserControl
    {
        /// <summary>
        /// Focus order, filled once by InitElementList. The handler reads its first element, so the
        /// list must not be empty.
        /// </summary>
        private List<ContentControl> TabElementList;

        /// <param name="elements">the elements, in Tab order.</param>
        private void InitElementList(params ContentControl[] elements)
        {

            TabElementList = new List<ContentControl>(elements);
            MessengerHelper.Register(this, LoginEvents.TabKeyEvent, delegate(MsgBase msg)
            {
                int focusIndex = -1;
                for (int i = 0; i < TabElementList.Count; i++)
                {
                    if (IsElementFocused(TabElementList[i]))
                    {
                        focusIndex = i;
                        break;
                    }
                }
                // Focus wraps to the first element when no tracked element is focused (-1) or the
                // last one is. With two elements, password at index 1 goes back to account at 0,
                // and account at 0 moves to password.
                if (focusIndex == -1 || focusIndex == TabElementList.Count - 1)
                {
                    ElementFocus(TabElementList[0]);
                }
                else
                {
                    ElementFocus(TabElementList[focusIndex + 1]);
                }
            });
        }

        public DrasaRaInputView()
        {
            InitializeComponent();
            DataContext = DrasaRaVM.Instance;

            InitElementList(txtAccount, txtPassword);
        }

        private bool IsElementFocused(UIElement element)
        {
            bool result = false;
            // Only the five listed control types can report focus. Any other element reads as
            // unfocused, and ElementFocus also does nothing for it.
            if (element is ComboBoxWithHeader)
            {
                result = element.IsFocused;
            }
            else if (element is TextBoxWithHint)
            {
                result = (element as TextBoxWithHint).IsFocused;
            }
            else if (element is PasswordBoxWithHint)
            {
                result = (element as PasswordBoxWithHint).IsFocused;
            }
            else if (element is Button)
            {
                result = element.IsFocused;
            }
            else if (element is CheckBox)
            {
                result = element.IsFocused;
            }

            return result;
        }

        private void ElementFocus(UIElement element)
        {
            if (element is ComboBoxWithHeader)
            {
                element.Focus();
            }
            else if (element is TextBoxWithHint)
            {
                (element as TextBoxWithHint).Focus();
            }
            else if (element is PasswordBoxWithHint)
            {
                (element as PasswordBoxWithHint).Focus();
            }
            else if (element is Button)
            {
                element.Focus();
            }
            else if (element is CheckBox)
            {
                element.Focus();
            }
        }

        private void Unlock_slider_DragStarted(object sender, DragStartedEventArgs e)
        {
        }

        private void Unlock_slider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The callback that disables the slider is passed to the view model, which decides
            // when to run it. The press-move flag raised on mouse down is cleared once the drag
            // ends.
            DrasaRaVM.Instance.ValidateSlidingCaptcha(delegate
            {
                unlock_slider.IsEnabled = false;
            });
            PrepareGlobalParams.IsEnableWindowPressMove = false;
        }

        private void Unlock_slider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            PrepareGlobalParams.IsEnableWindowPressMove = true;
        }
    }
}
