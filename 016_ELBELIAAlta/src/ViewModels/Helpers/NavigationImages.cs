/*
 * Maps a navigation pattern, a selection flag and a pair of directions to one of 48 icon bitmaps
 * stored as application resources. GetImageSource, and the indexer that forwards to it, branch
 * first on the pattern, then on the primary direction, then on the secondary direction, and
 * finally choose the selected or unselected variant. Each leaf reads a private static property
 * that builds its BitmapImage from a pack URI the first time it is asked for. The property keeps
 * that bitmap in a static field, so later lookups from any instance get the same object. Any
 * combination the switches do not list raises ArgumentOutOfRangeException.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ELBELIA.Alta.Navigation;

namespace ELBELIA.Alta.ViewModels.Helpers
{
    /// <summary>
    /// Has no instance state, because every bitmap lives in a static field. Any number of instances
    /// can be created, and they all serve the same cached images through INavigationImageProvider.
    /// </summary>
    public class NavigationImages : INavigationImageProvider
    {
        /// <summary>
        /// Backing caches for the lazy properties below, one for each pattern, primary direction,
        /// secondary direction and selection state (3 × 4 × 2 × 2 = 48). Each field stays null
        /// until its property is first read, and nothing here clears it afterwards.
        /// </summary>
        private static BitmapImage _circularRightDownUnselected;
        private static BitmapImage _circularRightDown;
        private static BitmapImage _circularRightUpUnselected;
        private static BitmapImage _circularRightUp;
        private static BitmapImage _circularLeftDownUnselected;
        private static BitmapImage _circularLeftDown;
        private static BitmapImage _circularLeftUpUnselected;
        private static BitmapImage _circularLeftUp;
        private static BitmapImage _sequentialRightDownUnselected;
        private static BitmapImage _sequentialRightDown;
        private static BitmapImage _sequentialRightUpUnselected;
        private static BitmapImage _sequentialRightUp;
        private static BitmapImage _sequentialLeftDownUnselected;
        private static BitmapImage _sequentialLeftDown;
        private static BitmapImage _sequentialLeftUpUnselected;
        private static BitmapImage _sequentialLeftUp;
        private static BitmapImage _serpentineRightDownUnselected;
        private static BitmapImage _serpentineRightDown;
        private static BitmapImage _serpentineRightUpUnselected;
        private static BitmapImage _serpentineLeftDownUnselected;
        private static BitmapImage _serpentineLeftDown;
        private static BitmapImage _serpentineLeftUpUnselected;
        private static BitmapImage _serpentineRightUp;
        private static BitmapImage _serpentineUpRightUnselected;
        private static BitmapImage _serpentineUpRight;
        private static BitmapImage _serpentineUpLeftUnselected;
        private static BitmapImage _serpentineUpLeft;
        private static BitmapImage _serpentineDownLeftUnselected;
        private static BitmapImage _serpentineDownLeft;
        private static BitmapImage _serpentineDownRightUnselected;
        private static BitmapImage _serpentineDownRight;
        private static BitmapImage _serpentineLeftUp;
        private static BitmapImage _sequentialUpRightUnselected;
        private static BitmapImage _sequentialUpRight;
        private static BitmapImage _sequentialUpLeftUnselected;
        private static BitmapImage _sequentialUpLeft;
        private static BitmapImage _sequentialDownLeftUnselected;
        private static BitmapImage _sequentialDownLeft;
        private static BitmapImage _sequentialDownRightUnselected;
        private static BitmapImage _sequentialDownRight;
        private static BitmapImage _circularUpRightUnselected;
        private static BitmapImage _circularUpRight;
        private static BitmapImage _circularUpLeftUnselected;
        private static BitmapImage _circularUpLeft;
        private static BitmapImage _circularDownLeftUnselected;
        private static BitmapImage _circularDownLeft;
        private static BitmapImage _circularDownRightUnselected;
        private static BitmapImage _circularDownRight;

        /// <summary>
        /// Index syntax for GetImageSource, taking the same four arguments in the same order; it
        /// adds no checks or caching of its own.
        /// </summary>
        public ImageSource this[NavigationPattern imageType, bool isSelected, NavigationDirection primary, NavigationDirection secondary] => GetImageSource(imageType, isSelected, primary, secondary);

        /// <summary>
        /// Returns the icon for one pattern and direction pair. Primary and secondary must lie on
        /// different axes: Up or Down needs Left or Right, and Left or Right needs Up or Down.
        /// isSelected only swaps the plain image for its -active counterpart. For example,
        /// (Circular, true, Up, Right) reaches CircularUpRight and loads circular-ur-active.png,
        /// while the same call with false reaches CircularUpRightUnselected and loads
        /// circular-ur.png.
        /// </summary>
        public ImageSource GetImageSource(NavigationPattern imageType, bool isSelected, NavigationDirection primary, NavigationDirection secondary)
        {
            // The outer switch picks the image family, and each family branch has the same
            // four-by-two shape. Supporting another pattern therefore takes another full nested
            // block plus sixteen new properties and fields.
            switch (imageType)
            {
                case NavigationPattern.Serpentine:
                    // Serpentine branch. A secondary on the same axis as the primary, such as Up
                    // with Up or Up with Down, falls to the inner default and throws naming
                    // secondary, not primary.
                    switch (primary)
                    {
                        case NavigationDirection.Up:
                            switch (secondary)
                            {
                                case NavigationDirection.Left:
                                    return isSelected ? SerpentineUpLeft : SerpentineUpLeftUnselected;
                                case NavigationDirection.Right:
                                    return isSelected ? SerpentineUpRight : SerpentineUpRightUnselected;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(secondary));
                            }
                        case NavigationDirection.Down:
                            switch (secondary)
                            {
                                case NavigationDirection.Left:
                                    return isSelected ? SerpentineDownLeft : SerpentineDownLeftUnselected;
                                case NavigationDirection.Right:
                                    return isSelected ? SerpentineDownRight : SerpentineDownRightUnselected;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(secondary));
                            }
                        // Horizontal primaries take a vertical secondary. Property names list the
                        // primary first, so Left then Up resolves to SerpentineLeftUp, whose file
                        // is serpentine-lu-active.png.
                        case NavigationDirection.Left:
                            switch (secondary)
                            {
                                case NavigationDirection.Up:
                                    return isSelected ? SerpentineLeftUp : SerpentineLeftUpUnselected;
                                case NavigationDirection.Down:
                                    return isSelected ? SerpentineLeftDown : SerpentineLeftDownUnselected;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(secondary));
                            }
                        case NavigationDirection.Right:
                            switch (secondary)
                            {
                                case NavigationDirection.Up:
                                    return isSelected ? SerpentineRightUp : SerpentineRightUpUnselected;
                                case NavigationDirection.Down:
                                    return isSelected ? SerpentineRightDown : SerpentineRightDownUnselected;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(secondary));
                            }
                        // Reached only when primary is none of the four listed directions, for
                        // example an out-of-range integer cast to NavigationDirection. The
                        // exception then names primary.
                        default:
                            throw new ArgumentOutOfRangeException(nameof(primary));
                    }
                // Sequential branch, with the same shape and the same axis checks as the
                // serpentine one; only the properties, and so the image files, differ.
                case NavigationPattern.Sequential:
                    switch (primary)
                    {
                        case NavigationDirection.Up:
                            switch (secondary)
                            {
                                case NavigationDirection.Left:
                                    return isSelected ? SequentialUpLeft : SequentialUpLeftUnselected;
                                case NavigationDirection.Right:
                                    return isSelected ? SequentialUpRight : SequentialUpRightUnselected;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(secondary));
                            }
                        case NavigationDirection.Down:
                            switch (secondary)
                            {
                                case NavigationDirection.Left:
                                    return isSelected ? SequentialDownLeft : SequentialDownLeftUnselected;
                                case NavigationDirection.Right:
                                    return isSelected ? SequentialDownRight : SequentialDownRightUnselected;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(secondary));
                            }
                        case NavigationDirection.Left:
                            switch (secondary)
                            {
                                case NavigationDirection.Up:
                                    return isSelected ? SequentialLeftUp : SequentialLeftUpUnselected;
                                case NavigationDirection.Down:
                                    return isSelected ? SequentialLeftDown : SequentialLeftDownUnselected;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(secondary));
                            }
                        case NavigationDirection.Right:
                            switch (secondary)
                            {
                                case NavigationDirection.Up:
                                    return isSelected ? SequentialRightUp : SequentialRightUpUnselected;
                                case NavigationDirection.Down:
                                    return isSelected ? SequentialRightDown : SequentialRightDownUnselected;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(secondary));
                            }
                        default:
                            throw new ArgumentOutOfRangeException(nameof(primary));
                    }
                // Circular branch, again with the same shape. An Up primary with a Down secondary
                // throws from the inner default here too.
                case NavigationPattern.Circular:
                    switch (primary)
                    {
                        case NavigationDirection.Up:
                            switch (secondary)
                            {
                                case NavigationDirection.Left:
                                    return isSelected ? CircularUpLeft : CircularUpLeftUnselected;
                                case NavigationDirection.Right:
                                    return isSelected ? CircularUpRight : CircularUpRightUnselected;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(secondary));
                            }
                        case NavigationDirection.Down:
                            switch (secondary)
                            {
                                case NavigationDirection.Left:
                                    return isSelected ? CircularDownLeft : CircularDownLeftUnselected;
                                case NavigationDirection.Right:
                                    return isSelected ? CircularDownRight : CircularDownRightUnselected;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(secondary));
                            }
                        case NavigationDirection.Left:
                            switch (secondary)
                            {
                                case NavigationDirection.Up:
                                    return isSelected ? CircularLeftUp : CircularLeftUpUnselected;
                                case NavigationDirection.Down:
                                    return isSelected ? CircularLeftDown : CircularLeftDownUnselected;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(secondary));
                            }
                        case NavigationDirection.Right:
                            switch (secondary)
                            {
                                case NavigationDirection.Up:
                                    return isSelected ? CircularRightUp : CircularRightUpUnselected;
                                case NavigationDirection.Down:
                                    return isSelected ? CircularRightDown : CircularRightDownUnselected;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(secondary));
                            }
                        default:
                            throw new ArgumentOutOfRangeException(nameof(primary));
                    }
                // An unknown pattern throws here before either direction is examined. When the
                // pattern and a direction are both invalid, only imageType is reported.
                default:
                    throw new ArgumentOutOfRangeException(nameof(imageType));
            }
        }

        #region Circular

        private static ImageSource CircularRightDownUnselected => _circularRightDownUnselected ?? (_circularRightDownUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/circular-rd.png")));

        private static ImageSource CircularRightDown => _circularRightDown ?? (_circularRightDown = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/circular-rd-active.png")));

        /// <summary>
        /// Unselected Right-then-Up circular image, returned for (Circular, false, Right, Up).
        /// </summary>
        private static ImageSource CircularRightUpUnselected => _circularRightUpUnselected ?? (_circularRightUpUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/circular-ru.png")));

        private static ImageSource CircularRightUp => _circularRightUp ?? (_circularRightUp = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/circular-ru-active.png")));

        private static ImageSource CircularLeftDownUnselected => _circularLeftDownUnselected ?? (_circularLeftDownUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/circular-ld.png")));

        /// <summary>
        /// Selected Left-then-Down circular image, returned for (Circular, true, Left, Down) and
        /// loaded from circular-ld-active.png.
        /// </summary>
        private static ImageSource CircularLeftDown => _circularLeftDown ?? (_circularLeftDown = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/circular-ld-active.png")));

        private static ImageSource CircularLeftUpUnselected => _circularLeftUpUnselected ?? (_circularLeftUpUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/circular-lu.png")));

        /// <summary>
        /// Last of the horizontal-primary circular images. The vertical-primary circular images sit
        /// in the second Circular region at the end of the class; the switch refers to each
        /// property by name, so region order has no effect on lookup.
        /// </summary>
        private static ImageSource CircularLeftUp => _circularLeftUp ?? (_circularLeftUp = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/circular-lu-active.png")));

        #endregion

        #region Sequential

        /// <summary>
        /// The sequential images with a Left or Right primary serve the horizontal cases of the
        /// sequential switch. For example, (Sequential, true, Right, Down) returns
        /// SequentialRightDown, built from sequential-rd-active.png.
        /// </summary>
        private static ImageSource SequentialRightDownUnselected => _sequentialRightDownUnselected ?? (_sequentialRightDownUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/sequential-rd.png")));

        private static ImageSource SequentialRightDown => _sequentialRightDown ?? (_sequentialRightDown = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/sequential-rd-active.png")));

        private static ImageSource SequentialRightUpUnselected => _sequentialRightUpUnselected ?? (_sequentialRightUpUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/sequential-ru.png")));

        private static ImageSource SequentialRightUp => _sequentialRightUp ?? (_sequentialRightUp = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/sequential-ru-active.png")));

        /// <summary>
        /// Unselected Left-then-Down sequential image, returned for (Sequential, false, Left,
        /// Down).
        /// </summary>
        private static ImageSource SequentialLeftDownUnselected => _sequentialLeftDownUnselected ?? (_sequentialLeftDownUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/sequential-ld.png")));

        private static ImageSource SequentialLeftDown => _sequentialLeftDown ?? (_sequentialLeftDown = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/sequential-ld-active.png")));

        private static ImageSource SequentialLeftUpUnselected => _sequentialLeftUpUnselected ?? (_sequentialLeftUpUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/sequential-lu.png")));

        /// <summary>
        /// Selected Left-then-Up sequential image. Its vertical-primary counterpart
        /// SequentialUpLeft uses a separate file, sequential-ul-active.png, so the order of the two
        /// directions matters.
        /// </summary>
        private static ImageSource SequentialLeftUp => _sequentialLeftUp ?? (_sequentialLeftUp = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/sequential-lu-active.png")));

        #endregion

        #region Serpentine

        /// <summary>
        /// This region holds all sixteen serpentine images, for both horizontal and vertical
        /// primaries, declared in mixed order. Every serpentine case in the switch maps to exactly
        /// one of them.
        /// </summary>
        private static ImageSource SerpentineRightDownUnselected => _serpentineRightDownUnselected ?? (_serpentineRightDownUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/serpentine-rd.png")));

        private static ImageSource SerpentineRightDown => _serpentineRightDown ?? (_serpentineRightDown = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/serpentine-rd-active.png")));

        /// <summary>
        /// Unselected Right-then-Up serpentine image. Its selected partner, SerpentineRightUp, is
        /// declared further down, and the two share the ru file stem.
        /// </summary>
        private static ImageSource SerpentineRightUpUnselected => _serpentineRightUpUnselected ?? (_serpentineRightUpUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/serpentine-ru.png")));

        private static ImageSource SerpentineLeftDownUnselected => _serpentineLeftDownUnselected ?? (_serpentineLeftDownUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/serpentine-ld.png")));

        private static ImageSource SerpentineLeftDown => _serpentineLeftDown ?? (_serpentineLeftDown = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/serpentine-ld-active.png")));

        private static ImageSource SerpentineLeftUpUnselected => _serpentineLeftUpUnselected ?? (_serpentineLeftUpUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/serpentine-lu.png")));

        private static ImageSource SerpentineRightUp => _serpentineRightUp ?? (_serpentineRightUp = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/serpentine-ru-active.png")));

        /// <summary>
        /// The vertical-primary serpentine images begin here. For example, (Serpentine, false, Up,
        /// Right) returns this one, loaded from serpentine-ur.png.
        /// </summary>
        private static ImageSource SerpentineUpRightUnselected => _serpentineUpRightUnselected ?? (_serpentineUpRightUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/serpentine-ur.png")));

        private static ImageSource SerpentineUpRight => _serpentineUpRight ?? (_serpentineUpRight = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/serpentine-ur-active.png")));

        private static ImageSource SerpentineUpLeftUnselected => _serpentineUpLeftUnselected ?? (_serpentineUpLeftUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/serpentine-ul.png")));

        private static ImageSource SerpentineUpLeft => _serpentineUpLeft ?? (_serpentineUpLeft = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/serpentine-ul-active.png")));

        /// <summary>
        /// Unselected Down-then-Left serpentine image, returned for (Serpentine, false, Down,
        /// Left).
        /// </summary>
        private static ImageSource SerpentineDownLeftUnselected => _serpentineDownLeftUnselected ?? (_serpentineDownLeftUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/serpentine-dl.png")));

        private static ImageSource SerpentineDownLeft => _serpentineDownLeft ?? (_serpentineDownLeft = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/serpentine-dl-active.png")));

        private static ImageSource SerpentineDownRightUnselected => _serpentineDownRightUnselected ?? (_serpentineDownRightUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/serpentine-dr.png")));

        /// <summary>
        /// Selected Down-then-Right serpentine image, loaded from serpentine-dr-active.png.
        /// </summary>
        private static ImageSource SerpentineDownRight => _serpentineDownRight ?? (_serpentineDownRight = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/serpentine-dr-active.png")));

        /// <summary>
        /// Selected Left-then-Up serpentine image, returned for (Serpentine, true, Left, Up). Its
        /// unselected partner, SerpentineLeftUpUnselected, appears earlier in this region.
        /// </summary>
        private static ImageSource SerpentineLeftUp => _serpentineLeftUp ?? (_serpentineLeftUp = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/serpentine-lu-active.png")));

        #endregion

        #region Sequential

        /// <summary>
        /// Vertical-primary sequential images, reached from the Up and Down cases of the sequential
        /// switch. For example, (Sequential, false, Up, Right) returns this one, built from
        /// sequential-ur.png.
        /// </summary>
        private static ImageSource SequentialUpRightUnselected => _sequentialUpRightUnselected ?? (_sequentialUpRightUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/sequential-ur.png")));

        private static ImageSource SequentialUpRight => _sequentialUpRight ?? (_sequentialUpRight = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/sequential-ur-active.png")));

        private static ImageSource SequentialUpLeftUnselected => _sequentialUpLeftUnselected ?? (_sequentialUpLeftUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/sequential-ul.png")));

        private static ImageSource SequentialUpLeft => _sequentialUpLeft ?? (_sequentialUpLeft = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/sequential-ul-active.png")));

        /// <summary>
        /// Unselected Down-then-Left sequential image, returned for (Sequential, false, Down,
        /// Left).
        /// </summary>
        private static ImageSource SequentialDownLeftUnselected => _sequentialDownLeftUnselected ?? (_sequentialDownLeftUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/sequential-dl.png")));

        private static ImageSource SequentialDownLeft => _sequentialDownLeft ?? (_sequentialDownLeft = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/sequential-dl-active.png")));

        private static ImageSource SequentialDownRightUnselected => _sequentialDownRightUnselected ?? (_sequentialDownRightUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/sequential-dr.png")));

        /// <summary>
        /// Selected Down-then-Right sequential image, returned for (Sequential, true, Down, Right).
        /// </summary>
        private static ImageSource SequentialDownRight => _sequentialDownRight ?? (_sequentialDownRight = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/sequential-dr-active.png")));

        #endregion

        #region Circular

        /// <summary>
        /// The vertical-primary circular images complete the set. With them, every accepted
        /// combination of pattern, direction pair and selection state has its own property, field
        /// and file.
        /// </summary>
        private static ImageSource CircularUpRightUnselected => _circularUpRightUnselected ?? (_circularUpRightUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/circular-ur.png")));

        private static ImageSource CircularUpRight => _circularUpRight ?? (_circularUpRight = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/circular-ur-active.png")));

        private static ImageSource CircularUpLeftUnselected => _circularUpLeftUnselected ?? (_circularUpLeftUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/circular-ul.png")));

        private static ImageSource CircularUpLeft => _circularUpLeft ?? (_circularUpLeft = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/circular-ul-active.png")));

        /// <summary>
        /// Unselected Down-then-Left circular image, returned for (Circular, false, Down, Left) and
        /// loaded from circular-dl.png.
        /// </summary>
        private static ImageSource CircularDownLeftUnselected => _circularDownLeftUnselected ?? (_circularDownLeftUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/circular-dl.png")));

        private static ImageSource CircularDownLeft => _circularDownLeft ?? (_circularDownLeft = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/circular-dl-active.png")));

        private static ImageSource CircularDownRightUnselected => _circularDownRightUnselected ?? (_circularDownRightUnselected = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/circular-dr.png")));

        /// <summary>
        /// Selected Down-then-Right circular image, returned for (Circular, true, Down, Right).
        /// Like every other property here, once its bitmap is loaded it is reused by every later
        /// call from any instance.
        /// </summary>
        private static ImageSource CircularDownRight => _circularDownRight ?? (_circularDownRight = new BitmapImage(new Uri("pack://application:,,,/Images/Icons/512x512/circular-dr-active.png")));

        #endregion
    }
}
