/*
 * Mutable event data pairing a template name with a handled flag and its handler.
 */
using System;

namespace ELBELIA.Alta.Map
{
    public class TemplateNameEventArgs : EventArgs
    {
        public string TemplateName { get; set; }

        public bool Handled { get; set; }

        public object Handler { get; set; }
    }
}
