/*
 * Declares a sensor session contract: start and stop the session, query status, close or reset the
 * device, capture or get images at a chosen size, and send named parameters. Capture, Status and
 * SendMessageToDevice take msgId by ref, so implementations can write back a message identifier.
 */
using System;
using SolriDor;
using SolriDor.Filters;


namespace SolriDor.Panoramic.SensorController
{
    public interface IP500Session
    {
        //Session methods
        CommandResult SessionStart();
        void SessionStop();

        //Get Status
        void Status(ref string msgId);

        //Sensor methods
        void SendDeviceClose(String msgId);
        void SendDeviceClose();
        void SendDeviceReset();

        void Capture(ImageMode pictureSize, ref string msgId);
        /// <summary>
        /// CaptureTo and GetTo name a server and port as the destination.
        /// </summary>
        void CaptureTo(ImageMode pictureSize, String serverName, int serverPort);

        void Get(string msgId, ImageMode pictureSize);
        void Get(ImageMode pictureSize);
        void GetTo(ImageMode pictureSize, String serverName, int serverPort);

        //Generic SendMessage function to abstract interface
        void SendMessageToDevice(string paramName, ref string msgId);
        void SendMessageToDevice(string paramName, string paramValue, ref string msgId);
    }
}
