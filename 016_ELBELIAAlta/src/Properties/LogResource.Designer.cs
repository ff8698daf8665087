namespace ELBELIA.Alta.Properties {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class LogResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LogResource() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ELBELIA.Alta.Properties.LogResource", typeof(LogResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &lt;?xml version=&quot;1.0&quot; encoding=&quot;utf-8\&quot; ?&gt;
        ///&lt;configuration&gt;
        ///	&lt;configSections&gt;
        ///		&lt;section name=&quot;log4net&quot; type=&quot;log4net.Config.Log4NetConfigurationSectionHandler, log4net&quot; /&gt;
        ///	&lt;/configSections&gt;
        ///
        ///	&lt;log4net&gt;
        ///		&lt;appender name=&quot;ProcessLogFileAppender&quot; type=&quot;log4net.Appender.RollingFileAppender&quot;&gt;
        ///			&lt;file value=&quot;logs/Process.log&quot; /&gt;
        ///			&lt;appendToFile value=&quot;true&quot; /&gt;
        ///			&lt;rollingStyle value=&quot;Size&quot; /&gt;
        ///			&lt;maxSize value=&quot;10MB&quot; /&gt;
        ///			&lt;maxSizeRollBackups value=&quot;10&quot; /&gt;
        ///			&lt;layout type=&quot;log4net.Layout.PatternLayout&quot;&gt;
        ///				&lt;convers [le reste de la chaîne a été tronqué]&quot;;.
        /// </summary>
        internal static string DebugLogConfig {
            get {
                return ResourceManager.GetString("DebugLogConfig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &lt;?xml version=&quot;1.0&quot; encoding=&quot;utf-8\&quot; ?&gt;
        ///&lt;configuration&gt;
        ///	&lt;configSections&gt;
        ///		&lt;section name=&quot;log4net&quot; type=&quot;log4net.Config.Log4NetConfigurationSectionHandler, log4net&quot; /&gt;
        ///	&lt;/configSections&gt;
        ///
        ///	&lt;log4net&gt;
        ///		&lt;appender name=&quot;ProcessLogFileAppender&quot; type=&quot;log4net.Appender.RollingFileAppender&quot;&gt;
        ///			&lt;file value=&quot;logs/Process.log&quot; /&gt;
        ///			&lt;appendToFile value=&quot;true&quot; /&gt;
        ///			&lt;rollingStyle value=&quot;Size&quot; /&gt;
        ///			&lt;maxSize value=&quot;10MB&quot; /&gt;
        ///			&lt;maxSizeRollBackups value=&quot;10&quot; /&gt;
        ///			&lt;layout type=&quot;log4net.Layout.PatternLayout&quot;&gt;
        ///				&lt;convers [le reste de la chaîne a été tronqué]&quot;;.
        /// </summary>
        internal static string ReleaseLogConfig {
            get {
                return ResourceManager.GetString("ReleaseLogConfig", resourceCulture);
            }
        }
    }
}
