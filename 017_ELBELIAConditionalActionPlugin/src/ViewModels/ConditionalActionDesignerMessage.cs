using ELBELIA.Alta.ViewModels;
using ELBELIA.ConditionalActionPlugin.Views;
using Mvvm.Overlay.Lightboxes;

namespace ELBELIA.ConditionalActionPlugin.ViewModels
{
    /// <summary>
    /// A Lightbox message, for a <see cref="ConditionalActionDesignerViewModel"/>.
    /// </summary>
    /// <seealso cref="Mvvm.Overlay.Lightboxes.LightboxMessage{ELBELIA.ConditionalActionPlugin.Views.ConditionalActionDesignerView}" />
    public class ConditionalActionDesignerMessage : LightboxMessage<ConditionalActionDesignerView>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionalActionDesignerMessage"/> class.
        /// </summary>
        public ConditionalActionDesignerMessage()
        {
            // Tells the lightbox which view model type to create for
            // ConditionalActionDesignerView.
            ViewModelType = typeof(ConditionalActionDesignerViewModel);
            ViewContext = MelbevoViewContext.Setup;
        }

        /// <summary>
        /// Gets or sets the attachment.
        /// </summary>
        /// <value>
        /// The attachment.
        /// </value>
        public ConditionalActionAttachment Attachment { get; set; }

        /// <summary>
        /// Gets or sets the result statement.
        /// </summary>
        /// <value>
        /// The result statement.
        /// </value>
        public ConditionalActionStatement ResultStatement { get; set; }

        /// <summary>
        /// Gets or sets the statement to edit.
        /// </summary>
        /// <value>
        /// The statement to edit.
        /// </value>
        public ConditionalActionStatement StatementToEdit { get; set; }
    }
}
