/*
 * Turns a ButtonIcons value into a new WPF element to show on a button. Most values build a vector
 * control from VectorImages, a few load a PNG from the application's resources into an Image, and
 * None yields null. Values the switch does not name go to subscribers of the static FindCustomIcon
 * event through a CustomButtonIconEventArgs, and the element a handler stores in IconView is
 * returned. Handlers must subscribe before Convert is asked for such a value, or Convert returns
 * null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ELBELIA.Alta.Views.VectorImages;

namespace ELBELIA.Alta.Views.Converters
{
    /// <summary>
    /// Has only static members, so an instance carries no state.
    /// </summary>
    public class ButtonIconConverter
    {
        /// <summary>
        /// Because the event is static, it keeps each subscribed handler and its target object
        /// alive until that handler unsubscribes. Handlers receive a null sender.
        /// </summary>
        public static event EventHandler<CustomButtonIconEventArgs> FindCustomIcon;

        static void RaiseFindCustomIcon(CustomButtonIconEventArgs e)
        {
            // The null-conditional call makes a raise with no subscribers do nothing, so
            // e.IconView stays null. With several handlers, each runs in turn on the same args,
            // and the last one to set IconView wins.
            FindCustomIcon?.Invoke(null, e);
        }

        /// <summary>
        /// Builds a new element on every call, because a WPF element can have only one visual
        /// parent and cannot be shared between buttons. Only the custom-icon path reads parameter.
        /// </summary>
        public static FrameworkElement Convert(ButtonIcons buttonIcon, object parameter = null)
        {
            switch (buttonIcon)
            {
                // Callers must accept null here, meaning no icon.
                case ButtonIcons.None: return null;
                case ButtonIcons.OkIcon: return new OkIcon();
                case ButtonIcons.QuestionMark: return new QuestionMark();
                case ButtonIcons.TrashIcon: return new Trash();
                case ButtonIcons.Plug: return new Plug();
                case ButtonIcons.Import: return new Import();
                case ButtonIcons.Export: return new Export();
                case ButtonIcons.Internet: return new Internet();
                case ButtonIcons.Phone: return new Phone();
                case ButtonIcons.Success: return new Success();
                case ButtonIcons.Failure: return new Failure();
                case ButtonIcons.Warning: return new Warning();
                case ButtonIcons.Wrench: return new Wrench();
                case ButtonIcons.NextIcon: return new NextIcon();
                case ButtonIcons.HMLogo: return new HMLogo();
                case ButtonIcons.Diagnostics: return new Diagnostics();
                case ButtonIcons.Save: return new Save();
                case ButtonIcons.Undo: return new Undo();
                case ButtonIcons.Copy: return new Copy();
                case ButtonIcons.Edit: return new Edit();
                case ButtonIcons.New: return new New();
                case ButtonIcons.Add: return new Add();
                case ButtonIcons.Harvest: return new Image { Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/Harvest.png")), Stretch = System.Windows.Media.Stretch.Uniform };
                case ButtonIcons.QuickNote: return new Image { Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/Note-Taking-m.png")), Stretch = System.Windows.Media.Stretch.Uniform };
                case ButtonIcons.Resume: return new Image { Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/Resume.png")), Stretch = System.Windows.Media.Stretch.Uniform };
                case ButtonIcons.CircularProgressWheel: return new CircularProgressWheel();
                case ButtonIcons.Weight: return new Weight();
                case ButtonIcons.TestWeight: return new TestWeight();
                case ButtonIcons.Moisture: return new Moisture();
                case ButtonIcons.Health: return new Health();
                case ButtonIcons.LevelDetect: return new LevelDetect();
                case ButtonIcons.Actuator: return new Actuator();
                case ButtonIcons.Map: return new Map();
                case ButtonIcons.Graph: return new Graph();
                case ButtonIcons.SpreadSheet: return new SpreadSheet();
                case ButtonIcons.GraphInfo: return new GraphInfo();
                case ButtonIcons.TenKey: return new TenKeyIcon();
                // Qualified because using System brings System.DateTime into scope too, which
                // would make a bare DateTime ambiguous.
                case ButtonIcons.DateTime: return new VectorImages.DateTime();
                case ButtonIcons.Compass: return new Compass();
                case ButtonIcons.Lock: return new Lock();
                case ButtonIcons.Magnify: return new Magnify();
                case ButtonIcons.Refresh: return new Refresh();
                case ButtonIcons.ZoomIn: return new ZoomIn();
                case ButtonIcons.ZoomOut: return new ZoomOut();
                case ButtonIcons.Timer: return new Timer();
                case ButtonIcons.Home: return new Home();
                case ButtonIcons.Cycle: return new Cycle();
                case ButtonIcons.Quad: return new Quad();
                case ButtonIcons.QuickNoteNoEllipse: return new QuickNote();
                case ButtonIcons.BackArrow: return new BackArrow();
                case ButtonIcons.TrendMap: return new Image { Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/Satellite.png")), Stretch = System.Windows.Media.Stretch.Uniform };
                case ButtonIcons.Satellite: return new Satellite();
                case ButtonIcons.Printer: return new Printer();
                // Diagnostics2 and Printer2 give bitmaps where Diagnostics and Printer give vector
                // controls, while Harvest2 gives a vector where Harvest gives a bitmap.
                case ButtonIcons.Diagnostics2: return new Image { Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/Diagnostics.png")), Stretch = System.Windows.Media.Stretch.Uniform };
                case ButtonIcons.Printer2: return new Image { Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/Label-Printer.png")), Stretch = System.Windows.Media.Stretch.Uniform };
                case ButtonIcons.Harvest2: return new Harvest();
                case ButtonIcons.Setup: return new Image { Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/Setup.png")), Stretch = System.Windows.Media.Stretch.Uniform };
                case ButtonIcons.Barcode: return new Barcode();
                case ButtonIcons.Maps: return new Image { Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/Maps.png")), Stretch = System.Windows.Media.Stretch.Uniform };
                case ButtonIcons.LineGraph: return new LineGraph();
                case ButtonIcons.Eye: return new Eye();
                case ButtonIcons.Placemark: return new Placemark();
                case ButtonIcons.Trait: return new Trait();
                // Reached by any ButtonIcons value without a case above. The raise is synchronous,
                // so IconView is read only after every handler has returned.
                default:
                    var e = new CustomButtonIconEventArgs(buttonIcon, parameter);
                    RaiseFindCustomIcon(e);
                    return e.IconView;
            }
        }
    }

    /// <summary>
    /// Carries one custom-icon request. Icon and Parameter are fixed at construction, and IconView
    /// is the slot a handler fills with its answer.
    /// </summary>
    public class CustomButtonIconEventArgs : EventArgs
    {
        readonly ButtonIcons _icon;
        readonly object _parameter;

        public CustomButtonIconEventArgs(ButtonIcons icon, object parameter)
        {
            _icon = icon;
            _parameter = parameter;
        }

        public object Parameter => _parameter;

        public ButtonIcons Icon => _icon;

        public FrameworkElement IconView { get; set; }
    }
}
