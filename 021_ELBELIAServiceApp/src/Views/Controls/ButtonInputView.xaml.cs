/*
 * User control that exposes Command and Text as dependency properties, so markup can bind them.
 * Their values live in the WPF property system, not in fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELBELIA.ServiceApp.Views.Controls
{
    public partial class ButtonInputView : UserControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(ButtonInputView), new PropertyMetadata(null));
        /// <summary>
        /// Text defaults to an empty string, while Command defaults to null.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(String), typeof(ButtonInputView), new PropertyMetadata(String.Empty));

        public ButtonInputView()
        {
            InitializeComponent();
        }

        public ICommand Command
        {
            get => (ICommand)this.GetValue(CommandProperty);
            set => this.SetValue(CommandProperty, value);
        }

        public String Text
        {
            get => (String)this.GetValue(TextProperty);
            set => this.SetValue(TextProperty, value);
        }
    }
}
