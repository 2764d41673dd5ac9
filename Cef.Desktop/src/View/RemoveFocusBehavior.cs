using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Cef.Desktop.View
{
    /// <summary>
    /// 控件获得焦点后，移除焦点
    /// http://stackoverflow.com/questions/14553375/wpf-button-focus-rectangle
    /// </summary>
    public class RemoveFocusBehavior : Behavior<Button>
    {
        protected override void OnAttached()
        {
            // Whenever the button gains focus, focus goes to the nearest focusable ancestor, so
            // the button never keeps focus and never shows a focus rectangle.
            AssociatedObject.GotFocus += (sender, args) => {
                FrameworkElement nextControl = (FrameworkElement)AssociatedObject.Parent;
                // The walk stops at the first focusable parent. If none exists, nextControl ends
                // up null and the scope's focused element is cleared.
                while (nextControl != null && !nextControl.Focusable)
                {
                    nextControl = (FrameworkElement)nextControl.Parent;
                }
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(AssociatedObject), nextControl);
            };

            base.OnAttached();
        }
    }
}
