namespace ELBELIA.Alta.Views {
    
    
    /// <summary>
    /// ConnectedDevices
    /// </summary>
    public class ConnectedDevices : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 10 ".\Views\ConnectedDevices.xaml"
        internal DorneBex.Wpf.Views.AppIconView Icon;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// ConnectedDevices Constructor
        /// </summary>
        public ConnectedDevices() {
            this.InitializeComponent();
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.7.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Melbevo;V5.0.0.0;component/views/connecteddevices.xaml", System.UriKind.Relative);
            
            #line 1 ".\Views\ConnectedDevices.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.7.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.Icon = ((DorneBex.Wpf.Views.AppIconView)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
