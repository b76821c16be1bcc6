// Stand-in for the sound service and its proxy: Beep prints "beep" and answers.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;

namespace Microsoft.Robotics.Services.Sample.Sound.Proxy
{
    public static class Contract
    {
        public const string Identifier = "http://schemas.microsoft.com/robotics/2006/08/sound.html";
    }

    [DataContract]
    public class BeepRequest
    {
        [DataMember]
        public bool Synchronous { get; set; }
    }

    public class Beep : Submit<BeepRequest, DsspResponsePort<DefaultSubmitResponseType>> { }

    public class SoundOperations : PortSet
    {
        public SoundOperations() : base(typeof(Beep)) { }

        public DsspResponsePort<DefaultSubmitResponseType> Beep(BeepRequest body)
        {
            return Operations.Send(this, new Beep(), body);
        }
    }
}

namespace Microsoft.Robotics.Services.Sample.Sound
{
    [Contract(Proxy.Contract.Identifier)]
    public class SoundService : DsspServiceBase
    {
        [ServicePort("/sound")]
        private Proxy.SoundOperations _mainPort = new Proxy.SoundOperations();
        private int _beeps;

        public SoundService(DsspServiceCreationPort creationPort) : base(creationPort) { }

        /// <summary>The beeps sounded so far.</summary>
        public int Beeps { get { return _beeps; } }

        [ServiceHandler(ServiceHandlerBehavior.Concurrent)]
        public IEnumerator<ITask> BeepHandler(Proxy.Beep beep)
        {
            Console.WriteLine("beep");
            Interlocked.Increment(ref _beeps);
            beep.ResponsePort.Post(new DefaultSubmitResponseType());
            yield break;
        }
    }
}
