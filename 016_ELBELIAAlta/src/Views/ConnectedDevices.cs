namespace ELBELIA.Alta.Views {
    
    
    /// <summary>
    /// ConnectedDevices
    /// </summary>
    public partial class ConnectedDevices : System.Windows.Controls.UserControl {
        
        
        /// <summary>
        /// ConnectedDevices Constructor
        /// </summary>
        public ConnectedDevices() {
            this.InitializeComponent();
        }
    }
}
