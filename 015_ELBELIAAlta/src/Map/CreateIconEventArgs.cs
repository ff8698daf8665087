/*
 * Carries a trait name and template name to handlers that can supply an icon and brush and set
 * Handled.
 */
using System;
using System.Windows.Media;
using ELBELIA.Alta.Views;

namespace ELBELIA.Alta.Map
{
    public class CreateIconEventArgs : EventArgs
    {
        public CreateIconEventArgs(string traitName, string template)
        {
            _traitName = traitName;
            _template = template;
            // The question-mark button icon is kept whenever no handler replaces it.
            Icon = ButtonIcons.Question;
        }
        public string TraitName
        {
            get { return _traitName; }
        }
        public string TemplateName
        {
            get { return _template; }
        }
        public bool Handled { get; set; }
        /// <summary>
        /// Typed as object, so a handler may supply any icon representation.
        /// </summary>
        public object Icon { get; set; }
        public Brush Color { get; set; } 

        /// <summary>The program's name for <see cref="Color"/>.</summary>
        public Brush Brush { get => Color; set => Color = value; }

        private readonly string _traitName;
        private readonly string _template;
    }
}
