/*
 * Exposes a map context to scripts as a read-only object with snake_case properties, each read
 * live from the wrapped MapContext on every access. The submap chain is wrapped once, at
 * construction, by building a new ScriptMapContext for each nested SubmapContext.
 */
using System;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Plugins.Scripting
{
    public class ScriptMapContext
    {
        #region Fields

        private readonly MapContext _context;
        private readonly ScriptMapContext _subContext;

        #endregion Fields

        #region Constructors

        public ScriptMapContext(MapContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            
            _context = context;  
            if (context.SubmapContext != null)
            {
                // Recursion stops at the first context whose SubmapContext is null, and there
                // sub_map_context stays null.
                _subContext = new ScriptMapContext(context.SubmapContext);
            }
        }

        #endregion Constructors

        #region Properties

        public int end_range { get { return _context.EndRange; } }

        public int end_row { get { return _context.EndRow; } }

        public string map_name { get { return _context.MapName; } }

        public int ranges { get { return _context.Ranges; } }

        public int rows { get { return _context.Rows; } }

        public int start_range { get { return _context.StartRange; } }

        public int start_row { get { return _context.StartRow; } }

        public ScriptMapContext sub_map_context { get { return _subContext; } }

        #endregion Properties
    }
}
