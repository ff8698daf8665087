/*
 * Tests how LightboxHostViewModel queues lightboxes by priority, passes a hide result back to the
 * sending message, and recovers when a lightbox fails to build or load. The stub Factory wraps
 * each message in a Lightbox with no view and one shared TestViewModel, or throws when Fail is
 * set. TestViewModel records each message it loads, in order, and throws for the one message named
 * in FailOn. Each test that builds a host calls Cleanup in a finally block. The last test drives a
 * view model directly, without a host.
 */
using ELBELIA.Alta.Views;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.Notification;
using Xunit;

namespace ELBELIA.Tests.Views
{
    /// <summary>
    /// Lightboxes through LightboxHostViewModel. No IView can be built here (any IView type loads
    /// WPF), so the test message takes its lightbox without attaching a view.
    /// </summary>
    [Collection("Views")]
    public sealed class LightboxTests
    {
        private sealed class TestMessage : LightboxMessage
        {
            public TestMessage(NotificationPriority priority) : base(typeof(object))
            {
                Priority = priority;
                AllowMultiple = true;
            }

            /// <summary>
            /// Left empty: with no view attached there is nothing for the message to set up when it
            /// is shown.
            /// </summary>
            public override void OnShowLightbox(ILightboxHost host, Lightbox lightbox)
            {
            }
        }

        private sealed class TestViewModel : LightboxViewModel<TestMessage>
        {
            /// <summary>
            /// Every load is appended, so one message shown twice appears twice; the first test
            /// asserts on this order.
            /// </summary>
            public readonly List<TestMessage> Loaded = new List<TestMessage>();
            public TestMessage FailOn;

            protected override void OnLightboxLoad(TestMessage msg)
            {
                // Compared by reference, so only the one chosen message fails to load.
                if (msg == FailOn) throw new InvalidOperationException("load failed");
                Loaded.Add(msg);
            }
        }

        private sealed class Factory : ILightboxFactory
        {
            public readonly TestViewModel ViewModel = new TestViewModel();
            public bool Fail;

            /// <summary>
            /// A single shared view model means every load from one host lands in the same Loaded
            /// list.
            /// </summary>
            public Lightbox GetLightbox(LightboxMessage message) =>
                Fail ? throw new InvalidOperationException("no view") : new Lightbox(null, ViewModel, message);

            public IView GetView<T>() where T : IView => throw new NotSupportedException();
            public IView GetView(Type viewType) => throw new NotSupportedException();
            public IWindowView GetWindowView<T>() where T : IWindowView => throw new NotSupportedException();
        }

        [Fact]
        public void ShowLightbox_ShowsByPriorityAndSendsTheResultBackToTheSender()
        {
            var factory = new Factory();
            var host = new LightboxHostViewModel(null, factory, null);
            var normal = new TestMessage(NotificationPriority.Normal);
            var low = new TestMessage(NotificationPriority.Low);
            var high = new TestMessage(NotificationPriority.High);
            LightboxResult received = null;
            high.ResultReceived += (s, r) => received = r;
            try
            {
                // Normal is shown at once, low waits behind it, and high then takes the place of
                // normal, which is why high is current.
                host.ShowLightbox(normal);
                host.ShowLightbox(low);
                host.ShowLightbox(high);
                Assert.Same(high, host.CurrentLightbox.Originator);

                // Hiding with OK and a bundle holding "Selected" = 7 should raise high's
                // ResultReceived with both.
                high.RequestHide(OverlayMessageResult.OK, new BundleEventArgs(new Dictionary<string, object> { { "Selected", 7 } }));

                Assert.True(high.IsHidden);
                Assert.Equal(OverlayMessageResult.OK, received.Result);
                // The bundle holds the value boxed as object, so it is cast back to int.
                Assert.True(received.Data.TryGetValue("Selected", out var selected) && (int)selected == 7);
                Assert.Same(normal, host.CurrentLightbox.Originator);
                // Normal loads, high replaces it, and normal loads again once high is hidden; low
                // is never loaded because normal still outranks it.
                Assert.Equal(new[] { normal, high, normal }, factory.ViewModel.Loaded);
            }
            finally
            {
                host.Cleanup();
            }
        }

        [Fact]
        public void ShowLightbox_WhenALightboxFailsToLoad_ShowsTheOneWaitingBehindIt()
        {
            var factory = new Factory();
            var host = new LightboxHostViewModel(null, factory, null);
            var normal = new TestMessage(NotificationPriority.Normal);
            var high = new TestMessage(NotificationPriority.High);
            // Loading high will throw, so the host has to cancel it and fall back to normal.
            factory.ViewModel.FailOn = high;
            try
            {
                host.ShowLightbox(normal);
                host.ShowLightbox(high);

                Assert.Equal(LightboxResult.Cancelled, high.Result);
                Assert.Same(normal, host.CurrentLightbox?.Originator);
            }
            finally
            {
                host.Cleanup();
            }
        }

        [Fact]
        public void ShowLightbox_WhenTheViewCannotBeBuilt_TellsTheUserAndCancelsTheMessage()
        {
            // Fail makes GetLightbox throw "no view" before any view model is loaded.
            var host = new LightboxHostViewModel("lightbox-tests", new Factory { Fail = true }, null);
            var message = new TestMessage(NotificationPriority.Normal);
            UserNotification error = null;
            EventHandler<NotificationEventArgs<UserNotification>> handler = (s, e) =>
            {
                // NotificationHub is static and shared by the whole process, so only the
                // notification carrying this test's error text is kept.
                if (e.Notification.Message.Contains("no view")) error = e.Notification;
            };
            NotificationHub.UserNotificationRequest += handler;
            try
            {
                host.ShowLightbox(message);
            }
            finally
            {
                // Unsubscribing in finally keeps the handler from outliving this test on the
                // static hub.
                NotificationHub.UserNotificationRequest -= handler;
                host.Cleanup();
            }

            Assert.Equal(LightboxResult.Cancelled, message.Result);
            Assert.Equal(NotificationSeverity.Error, error.Severity);
            // After the failure the host is left with nothing current.
            Assert.Null(host.CurrentLightbox);
        }

        private sealed class OkViewModel : LightboxViewModel<TestMessage>
        {
            protected override void OnLightboxLoad(TestMessage msg)
            {
            }

            /// <summary>
            /// Hides with a result only, passing no bundle.
            /// </summary>
            public void Ok() => HideLightbox(OverlayMessageResult.OK);
        }

        [Fact]
        public void HideLightbox_WithAResultButNoBundle_SendsTheEmptyBundle()
        {
            var message = new TestMessage(NotificationPriority.Normal);
            LightboxResult received = null;
            message.ResultReceived += (s, r) => received = r;
            var viewModel = new OkViewModel();
            // OnLoad is called directly, so the message is bound to the view model without a host.
            viewModel.OnLoad(message);

            viewModel.Ok();

            Assert.Equal(OverlayMessageResult.OK, received.Result);
            // Asserted with Same: the shared empty instance must be sent, not a new empty bundle.
            Assert.Same(BundleEventArgs.Empty, received.Data);
        }
    }
}
