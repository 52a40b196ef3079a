// Stand-in for IIS's ASP.NET compatibility mode, which Mono's WCF lacks: Mono runs each operation on a
// thread where HttpContext.Current is null, so this endpoint behavior (registered in Web.config as
// "httpContext") gives each call an HttpContext of the application and clears it after the call.
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Web;
using System.Web.Hosting;

namespace wcfProductPrice
{
    public class HttpContextBehavior : BehaviorExtensionElement, IEndpointBehavior, ICallContextInitializer
    {
        #region BehaviorExtensionElement

        public override Type BehaviorType
        {
            get { return typeof(HttpContextBehavior); }
        }

        protected override object CreateBehavior()
        {
            return new HttpContextBehavior();
        }

        #endregion

        #region IEndpointBehavior

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            foreach (DispatchOperation oOperation in endpointDispatcher.DispatchRuntime.Operations)
            {
                oOperation.CallContextInitializers.Add(this);
            }
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

        public void Validate(ServiceEndpoint endpoint) { }

        #endregion

        #region ICallContextInitializer

        public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("ProductPrice.svc", string.Empty, TextWriter.Null));
            return null;
        }

        public void AfterInvoke(object correlationState)
        {
            HttpContext.Current = null;
        }

        #endregion
    }
}
