/*
 * Adapts a TextBox, DatePicker or ComboBox to IFocusableEditor. The constructor subscribes to the
 * control's focus events, captures the binding expression of its main value property, and keeps
 * the element's dispatcher so Focus, UpdateSource and UpdateTarget can be called from any thread.
 * Control focus events are re-raised as the wrapper's GotFocus and LostFocus, and caret moves and
 * select-all act only on a TextBox. Other element types get the focus callback but no event wiring
 * or binding expression.
 */
using DorneBex.Wpf; 
using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Data; 
using System.Windows.Input; 
using System.Windows.Threading; 
 
namespace ELBELIA.Alta.Views; 
 
public class FocusableEditor : IFocusableEditor 
{ 
    private readonly FrameworkElement _element; 
    private readonly BindingExpression? _expression; 
    private readonly Func<bool> _focus; 
 
    public FocusableEditor(FrameworkElement element) 
    { 
        // Focus() can return false even when keyboard focus is possible, so Keyboard.Focus is
        // tried and success is judged by the element actually holding keyboard focus.
        _focus = () =>
        { 
            var focused = element.Focus(); 
            if (!focused) 
            { 
                Keyboard.Focus(element); 
                focused = Equals(Keyboard.FocusedElement, element); 
            } 
        
            return focused; 
        }; 
 
        if (element is TextBox) 
        { 
            element.LostFocus += OnLostFocus; 
            element.GotKeyboardFocus += FocusHandler; 
            // Both LostFocus and PreviewLostKeyboardFocus route to OnLostFocus, so one focus loss
            // can raise the wrapper's LostFocus more than once.
            element.PreviewLostKeyboardFocus += OnLostFocus; 
 
            // Null when Text has no binding; UpdateSource and UpdateTarget then do nothing.
            _expression = element.GetBindingExpression(TextBox.TextProperty); 
        } 
        else if (element is DatePicker datePicker) 
        { 
            datePicker.GotKeyboardFocus += FocusHandler; 
            datePicker.LostKeyboardFocus += OnLostFocus; 
            // These controls also raise focus events as focus moves between their inner parts;
            // OnLostFocus filters those out with IsKeyboardFocusWithin.
            datePicker.LostFocus += OnLostFocus; 
 
            _expression = datePicker.GetBindingExpression(DatePicker.SelectedDateProperty); 
        } 
        else if (element is ComboBox comboBox) 
        { 
            comboBox.GotKeyboardFocus += FocusHandler; 
            comboBox.LostKeyboardFocus += OnLostFocus; 
            comboBox.LostFocus += OnLostFocus; 
 
            _expression = comboBox.GetBindingExpression(ComboBox.TextProperty); 
        } 
 
        Dispatcher = element.Dispatcher; 
        _element = element; 
    } 

    public Dispatcher Dispatcher { get; }
     
    public bool Focus() 
    { 
        if (Dispatcher.CheckAccess()) 
        { 
            return _focus.Invoke(); 
        } 
         
        // Invoke is synchronous so the focus result can be returned to a caller on another thread.
        return Dispatcher.Invoke(() => _focus.Invoke()); 
    } 
 
    public event EventHandler? GotFocus; 
    public event EventHandler? LostFocus; 
     
    public bool MoveLeft() 
    { 
        if (_element is TextBox tb) 
        { 
            // Returns false without changes at the start of the text and for any non-TextBox
            // element.
            if (tb.CaretIndex == 0) 
            { 
                return false; 
            } 
     
            tb.CaretIndex--; 
     
            return true; 
        } 
     
        return false; 
    } 
 
    public bool MoveRight() 
    { 
        if (_element is TextBox tb) 
        { 
            // Null text counts as length 0; e.g. with text "12" a caret at 2 is already at the end
            // and the method returns false.
            var length = 0; 
            if (tb.Text is not null) 
            { 
                length = tb.Text.Length; 
            } 
     
            if (tb.CaretIndex >= length) 
            { 
                return false; 
            } 
     
            tb.CaretIndex++; 
     
            return true; 
        } 
     
        return false; 
    } 
 
    public void SelectAll() 
    { 
        if (_element is TextBox tb) 
        { 
            tb.SelectAll(); 
        } 
    } 

    public void UpdateSource() 
    {
        if (_expression is not null && Dispatcher is not null)
        {
            if (!Dispatcher.CheckAccess())
            {
                // BeginInvoke queues the update, so off-thread callers return before the source
                // has actually been written.
                Dispatcher.BeginInvoke(() => _expression.UpdateSource());
            }
            else
            {
                _expression.UpdateSource();
            }
        }
    }

    public void UpdateTarget() 
    {
        if (_expression is not null && Dispatcher is not null)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(() => _expression.UpdateTarget());
            }
            else
            {
                _expression.UpdateTarget();
            }
        }
    }
 
    private void FocusHandler(object sender, RoutedEventArgs args) 
    { 
        if (sender is TextBox tb) 
        { 
            // Only a caret at the start triggers select-all, so a caret left mid-text keeps its
            // position when focus returns.
            if (tb.CaretIndex <= 0) 
            { 
                tb.SelectAll(); 
            } 
        } 
         
        GotFocus?.Invoke(this, args); 
    } 
     
    private void OnLostFocus(object sender, RoutedEventArgs e) 
    { 
        // Focus moved to a part inside the DatePicker, so the editor has not really lost focus.
        if (sender is DatePicker dp && dp.IsKeyboardFocusWithin) 
        { 
            return; 
        } 

        if (sender is ComboBox cb) 
        { 
            if (cb.IsKeyboardFocusWithin) 
            { 
                return; 
            } 

            // Focus has left the ComboBox entirely, so an open drop-down is closed before
            // LostFocus is raised.
            if (cb.IsDropDownOpen) 
            { 
                cb.IsDropDownOpen = false; 
            } 
        } 
         
        LostFocus?.Invoke(this, e); 
    } 
} 
