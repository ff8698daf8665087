namespace ELBELIA.Alta.Properties {
    
    public partial class Resource {
        
        /// <summary>
        ///   Looks up a localized string similar to A background synchronization attempt was unsuccessful..
        /// </summary>
        public static string SynchronizationController_A_background_synchronization_attempt_was_unsuccessful_ {
            get {
                return ResourceManager.GetString("SynchronizationController_A_background_synchronization_attempt_was_unsuccessful_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You may need to delete your project locally and download it again from the cloud.
        /// </summary>
        public static string SynchronizationController_You_may_need_to_delete_your_project_locally_and_download_it_again_from_the_cloud {
            get {
                return ResourceManager.GetString("SynchronizationController_You_may_need_to_delete_your_project_locally_and_download_it_again_from_the_cloud", resourceCulture);
            }
        }
    }
}
