/*
 * Event arguments for a template change, carrying the new template and the one it replaced, both
 * set by the constructor.
 */
using System;
using ELBELIA.Alta.Map;
namespace ELBELIA.Alta.Storage.Map
{
	public class TemplateChangedEventArgs : AsyncEventArgs
	{
		public Template Template { get; private set; }
		public TemplateChangedEventArgs(Template template, Template previous)
		{
			Template = template;
			PreviousTemplate = previous;
		}
		public Template PreviousTemplate { get; private set; }
	}
}
