/*
 * A set of brushes for an icon's foreground, one for each button state. GetBrush picks one from a
 * view model's pressed and selected flags and whether its command can execute. Defaults builds a
 * set from application resources and fixed brushes.
 */
using ELBELIA.Alta.Setup;
using System.Windows;
using System.Windows.Media;

namespace ELBELIA.Alta.Views.Converters
{
    /// <summary>
    /// A struct, so assigning it copies all six brush references; changing a copy leaves the
    /// original set unchanged.
    /// </summary>
    public struct IconButtonStates
    {
        public Brush Default
        {
            get;
            set;
        }

        public Brush Selected
        {
            get;
            set;
        }

        public Brush Disabled
        {
            get;
            set;
        }

        public Brush DisabledSelected
        {
            get;
            set;
        }

        public Brush Pressed
        {
            get;
            set;
        }

        public Brush PressedSelected
        {
            get;
            set;
        }

        /// <summary>
        /// Looks up resources on every call and leaves PressedSelected null, so a pressed, selected
        /// button falls back to Pressed.
        /// </summary>
        public static IconButtonStates Defaults
        {
            get
            {
                return new IconButtonStates
                {
                    Default = Application.Current.FindResource("HeaderDarkGradient") as Brush,
                    Disabled = Brushes.DarkGray,
                    Selected = Application.Current.FindResource("IconSelectedGradient") as Brush,
                    DisabledSelected = new LinearGradientBrush(Colors.Yellow, Colors.GreenYellow, 90)
                    {
                        Opacity = 0.5
                    },
                    Pressed = Brushes.Black
                };
            }
        }

        /// <summary>
        /// Pressed brushes win when set; otherwise selection and CanExecute(null) decide. With
        /// Defaults, a selected, unpressed button whose command cannot execute gets
        /// DisabledSelected.
        /// </summary>
        public Brush GetBrush(IconButtonViewModel vm)
        {
            if (vm == null)
            {
                return Default;
            }
            if (vm.IsPressed)
            {
                if (vm.IsSelected && PressedSelected != null)
                {
                    return PressedSelected;
                }
                if (Pressed != null)
                {
                    return Pressed;
                }
            }
            Brush brush;
            if (vm.IsSelected)
            {
                brush = vm.Command.CanExecute(null) ? Selected : DisabledSelected;
            }
            else
            {
                brush = vm.Command.CanExecute(null) ? Default : Disabled;
            }
            return brush;
        }
    }
}
