/*
 * Checks how ViewContextHub switches and cleans view contexts. Switching reports both the previous
 * and the new context, and cleaning raises its two events in order without changing the current
 * context. The hub's state is static, so the first test sets a known starting context and puts it
 * back in finally.
 */
using ELBELIA.Alta.Views;
using Xunit;

namespace ELBELIA.Tests.Views
{
    /// <summary>The view context lifecycle screens follow through ViewContextHub.</summary>
    [Collection("Views")]
    public sealed class ViewContextHubTests
    {
        [Fact]
        public void ChangeViewContext_MakesTheContextCurrentAndTellsListenersThePreviousOne()
        {
            // Sets a known context first, so Previous has a fixed expected value.
            ViewContextHub.ChangeViewContext(this, ViewContext.Application);
            ViewContextChangedEventArgs seen = null;
            EventHandler<ViewContextChangedEventArgs> handler = (s, e) => seen = e;
            ViewContextHub.CurrentViewContextChanged += handler;
            try
            {
                ViewContextHub.ChangeViewContext(this, new ViewContext("Harvest"));
            }
            finally
            {
                ViewContextHub.CurrentViewContextChanged -= handler;
                ViewContextHub.ChangeViewContext(this, ViewContext.Application);
            }

            Assert.Equal(ViewContext.Application, seen.Previous);
            // A new ViewContext with the same name compares equal, so equality here goes by value,
            // not by reference.
            Assert.True(seen.Current == new ViewContext("Harvest"));
        }

        [Fact]
        public void CleanViewContext_RaisesCleaningThenCleanedAndKeepsTheCurrentContext()
        {
            var steps = new List<string>();
            EventHandler<ViewContext> cleaning = (s, c) => steps.Add("cleaning " + c);
            EventHandler<ViewContext> cleaned = (s, c) => steps.Add("cleaned " + c);
            ViewContextHub.ViewContextCleaning += cleaning;
            ViewContextHub.ViewContextCleaned += cleaned;
            var before = ViewContextHub.CurrentContext;
            try
            {
                // Cleaning a context neither switches to it nor away from the current one.
                ViewContextHub.CleanViewContext(this, ViewContext.CleanOnMain);
            }
            finally
            {
                ViewContextHub.ViewContextCleaning -= cleaning;
                ViewContextHub.ViewContextCleaned -= cleaned;
            }

            Assert.Equal(new[] { "cleaning CleanOnMain", "cleaned CleanOnMain" }, steps);
            Assert.Equal(before, ViewContextHub.CurrentContext);
        }
    }
}
