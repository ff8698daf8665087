namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Names a group of screens whose view models live and are cleaned together. Two contexts with
    /// the same name are equal.
    /// </summary>
    public class ViewContext
    {
        /// <summary>
        /// Matches a view model of any context.
        /// </summary>
        public static readonly ViewContext Any = new ViewContext("Any");

        /// <summary>
        /// Lives as long as the application; cleaning it cleans every context.
        /// </summary>
        public static readonly ViewContext Application = new ViewContext("Application");

        /// <summary>
        /// Cleaned whenever the main screen is shown.
        /// </summary>
        public static readonly ViewContext CleanOnMain = new ViewContext("CleanOnMain");

        public static readonly ViewContext None = new ViewContext("None");

        private readonly string _name;

        public ViewContext(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }

        public static implicit operator DorneBex.Mvvm.ViewContext(ViewContext context) => context is null ? null : new DorneBex.Mvvm.ViewContext(context.Name);

        public override bool Equals(object obj)
        {
            var other = obj as ViewContext;
            return other != null && string.Equals(_name, other._name);
        }

        public override int GetHashCode()
        {
            return _name == null ? 0 : _name.GetHashCode();
        }

        public override string ToString()
        {
            return _name;
        }

        public static bool operator ==(ViewContext left, ViewContext right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ViewContext left, ViewContext right)
        {
            return !Equals(left, right);
        }
    }
}
