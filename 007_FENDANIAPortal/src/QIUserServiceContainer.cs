using System;
using TELVINIA.Utils;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Service container of the application that also holds the services of the current user (IUser, IBasket, ...):
    /// they are kept in the service container of the user's ticket and looked for before the application's services.
    /// </summary>
    public class QIUserServiceContainer : ServiceContainer
    {
        public QIUserServiceContainer(IServiceProvider parentProvider) : base(parentProvider)
        {
        }

        private static ServiceContainer userContainer
        {
            get { return PortalController.GetTicket()?.ServiceContainer as ServiceContainer; }
        }

        public override object GetService(Type serviceType)
        {
            object service = userContainer?.GetService(serviceType);
            return service ?? base.GetService(serviceType);
        }

        public override T GetService<T>()
        {
            object service = userContainer?.GetService(typeof(T));
            return service != null ? (T)service : base.GetService<T>();
        }

        /// <summary>
        /// Adds a service of the current user; without a current user (no request) it becomes a service of the application.
        /// </summary>
        public void AddUserService(Type serviceType, object serviceInstance)
        {
            ServiceContainer user = userContainer;
            if (user != null) user.AddService(serviceType, serviceInstance);
            else AddService(serviceType, serviceInstance);
        }

        public override void RemoveService(Type serviceType)
        {
            ServiceContainer user = userContainer;
            if (user != null && user.GetService(serviceType) != null) user.RemoveService(serviceType);
            else base.RemoveService(serviceType);
        }

        public override void RemoveServiceWithDispose(Type serviceType)
        {
            ServiceContainer user = userContainer;
            if (user != null && user.GetService(serviceType) != null) user.RemoveServiceWithDispose(serviceType);
            else base.RemoveServiceWithDispose(serviceType);
        }
    }
}
