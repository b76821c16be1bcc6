// Stand-in for the timer service and its proxy: Wait answers after Interval milliseconds, and waits run
// side by side.
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;

namespace Microsoft.Robotics.Services.Sample.Timer.Proxy
{
    public static class Contract
    {
        public const string Identifier = "http://schemas.microsoft.com/robotics/2006/08/timer.html";
    }

    [DataContract]
    public class SetTimerRequest
    {
        [DataMember]
        public int Interval { get; set; }
    }

    public class Wait : Submit<SetTimerRequest, DsspResponsePort<DefaultSubmitResponseType>> { }

    public class TimerOperations : PortSet
    {
        public TimerOperations() : base(typeof(Wait)) { }

        public DsspResponsePort<DefaultSubmitResponseType> Wait(SetTimerRequest body)
        {
            return Operations.Send(this, new Wait(), body);
        }
    }
}

namespace Microsoft.Robotics.Services.Sample.Timer
{
    [Contract(Proxy.Contract.Identifier)]
    public class TimerService : DsspServiceBase
    {
        [ServicePort("/timer")]
        private Proxy.TimerOperations _mainPort = new Proxy.TimerOperations();

        public TimerService(DsspServiceCreationPort creationPort) : base(creationPort) { }

        [ServiceHandler(ServiceHandlerBehavior.Concurrent)]
        public IEnumerator<ITask> WaitHandler(Proxy.Wait wait)
        {
            Task.Delay(wait.Body.Interval).ContinueWith(delegate { wait.ResponsePort.Post(new DefaultSubmitResponseType()); });
            yield break;
        }
    }
}
