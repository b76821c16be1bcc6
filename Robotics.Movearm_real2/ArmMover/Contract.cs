/*
 * Declares the identifier string that the DSS runtime uses to recognise the arm mover service
 * contract, together with the namespace aliases for the drive, subscription, gamepad, utility and
 * webcam services.
 */
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.Core.DsspHttp;
using Microsoft.Dss.ServiceModel.Dssp;

using Microsoft.Dss.Core;

// Alias declarations for service dependencies
using drive = Microsoft.Robotics.Services.Drive.Proxy;
using submgr = Microsoft.Dss.Services.SubscriptionManager;
using xg = Microsoft.Robotics.Services.XInputGamepad.Proxy;
using ut = Microsoft.Robotics.Services.Utility.Proxy;
using webcam = Microsoft.Robotics.Services.WebCam.Proxy;
using webcamCommon = Microsoft.Robotics.Services.WebCam.Proxy;

namespace Robotics.Movearm_real2.ArmMover
{
    internal static class Contract
    {
        /// <summary>
        /// Manifests and proxies find the service by this exact string, so changing it breaks any
        /// reference that still uses the old value.
        /// </summary>
        public const string Identifier = "http://schemas.tempuri.org/2008/02/movearm_real2/armmover.html";
    }
}
