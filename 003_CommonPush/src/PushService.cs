/*
 * Exposes a process-wide push service that carries the NotificationHubService used for
 * registration. Current starts as a do-nothing service, so callers can use it before a real one is
 * assigned.
 */
namespace Common.Push
{
    public abstract class PushService
    {
        public NotificationHubService NotificationHubService { get; }

        protected PushService(NotificationHubService notificationHubService)
        {
            NotificationHubService = notificationHubService;
        }

        /// <summary>
        /// Settable, so a real service can replace the default; until then updates still run, but
        /// Register and Unregister do nothing.
        /// </summary>
        public static PushService Current { get; set; } = new NoImplPushService();

        private class NoImplPushService : PushService
        {
            public NoImplPushService() : base(new NoImplNotificationHubService())
            {
            }

            private class NoImplNotificationHubService : NotificationHubService
            {
                protected override void Register(object registerHandle, string[] tags)
                {
                }

                protected override void Unregister()
                {
                }
            }
        }
    }
}
