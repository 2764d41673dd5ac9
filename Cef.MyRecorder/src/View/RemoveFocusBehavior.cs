/*
 * A behavior for a Button: when the button gets focus, it walks up the logical parents to the
 * first focusable element and makes that the focused element in the button's focus scope, so
 * keyboard input goes back to that element.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Cef.MyRecorder.View
{
    /// <summary>
    /// 當 Add 按鈕按下時，將焦點移回到有支援鍵盤輸入的元素上
    /// </summary>
    public class RemoveFocusBehavior : Behavior<Button>
    {
        protected override void OnAttached()
        {
            AssociatedObject.GotFocus += (sender, args) =>
            {
                var firstFocusableParent = (FrameworkElement)AssociatedObject.Parent;
                // The walk stops at the first focusable parent or when a parent is null, so at the
                // top of the tree null is passed on as the focused element.
                while (firstFocusableParent != null && firstFocusableParent is IInputElement && !((IInputElement)firstFocusableParent).Focusable)
                {
                    firstFocusableParent = (FrameworkElement)firstFocusableParent.Parent;
                }

                var currentFocusScope = FocusManager.GetFocusScope(AssociatedObject);
                // This sets logical focus within the button's focus scope.
                FocusManager.SetFocusedElement(currentFocusScope, firstFocusableParent);
            };

            base.OnAttached();
        }
    }
}
