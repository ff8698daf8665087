/*
 * Checks that a form overlay finds values inside a single-line group by item key, and enables OK
 * only after both required items are filled.
 */
using Mvvm.Overlay;
using Mvvm.Overlay.ViewModels;
using Xunit;

namespace ELBELIA.Tests.Views
{
    /// <summary>A form overlay over items grouped on one line.</summary>
    [Collection("Views")]
    public sealed class FormOverlayTests
    {
        [Fact]
        public void FormOverlay_CollectsGroupedValuesAndAllowsOkOnlyWhenRequiredItemsAreFilled()
        {
            var form = new FormDictionary
            {
                new SingleLineFormItem("name", "Name", new Dictionary<string, FormItem>
                {
                    { "first", new StringFormItem("first", "First") },
                    { "last", new StringFormItem("last", "Last") }
                })
            };
            form.Add("Who harvested this map?");
            var data = new FormOverlayData(form);
            var viewModel = new FormOverlayViewModel { Data = data };

            // Items nested in the group are reached directly by their own keys. While last is
            // still empty, OK stays disabled.
            data["first"].Value = "Ada";
            Assert.False(viewModel.OkCommand.CanExecute(null));

            data["last"].Value = "Lovelace";
            Assert.True(viewModel.OkCommand.CanExecute(null));
            Assert.Equal(new object[] { "Ada", "Lovelace" }, new[] { data["first"].Value, data["last"].Value });
        }
    }
}
