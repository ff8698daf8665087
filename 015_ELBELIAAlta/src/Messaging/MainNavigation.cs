/*
 * Holds string keys for main navigation targets, plus Token, a GUID string generated fresh at each
 * process start, so Token never equals a value kept from an earlier run.
 */
using System;

namespace ELBELIA.Alta.Messaging
{
    public static class MainNavigation
    {
        public const string ReturnToMainMenu = "ReturnMain";
        public const string Maps = "Maps";
        public const string NavigateBack = "MainNavigateBack";
        public const string HarvestSetup = "HarvetSetup";
        public const string MainMenu = "MainMenu";
        public const string SETUP = "Setup";
        public const string HARVEST = "harvest";
        public static string Token = Guid.NewGuid().ToString();
    }
}
