/*
 * Defines the application's own named view contexts and lists them together with the built-in Any,
 * Application and CleanOnMain contexts.
 */
using ELBELIA.Alta.Views;
using System.Collections.Generic;

namespace ELBELIA.Alta.ViewModels
{
    public class MelbevoViewContext
    {
        public static readonly ViewContext Harvest = new ViewContext("Harvest");

        public static readonly ViewContext Setup = new ViewContext("Setup");

        public static readonly ViewContext Maps = new ViewContext("Maps");

        public static readonly ViewContext MainMenu = new ViewContext("MainMenu");

        public static readonly ViewContext HarvestSetup = new ViewContext("HarvestSetup");

        public static IEnumerable<ViewContext> GetAllContexts()
        {
            // Builds a new list on each call, with the built-in contexts first and then the five
            // defined here.
            return new List<ViewContext> {ViewContext.Any, ViewContext.Application, ViewContext.CleanOnMain, Harvest, Setup, Maps, MainMenu, HarvestSetup};
        }
    }
}
