/*
 * Overlay result whose Data is the FormOverlayData that was shown, typed through the generic base.
 */
namespace Mvvm.Overlay
{
    public class FormOverlayResult : OverlayResult<FormOverlayData>
    {
        public FormOverlayResult(OverlayMessageResult result, FormOverlayData data)
            : base(result, data)
        {
        }
    }
}
