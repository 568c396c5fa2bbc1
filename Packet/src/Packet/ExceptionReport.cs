/*
 * Sends a client error report to the server. It bundles the log message, the stack trace and a
 * context string with the client OS and the Unity application version, both read when the packet
 * is constructed. The reply carries no data and OnResponse does nothing.
 */
using UnityEngine;

namespace Packet
{
    public class ExceptionReport : Packet<ExceptionReport.SendData, ExceptionReport.ReceiveData>
    {
        public ExceptionReport(string logString, string stackTrace, string ctx)
            : base(false, new SendData
            {clientOS = PhoneInterface.GetOS(), clientVersion = Application.version, logString = logString, stackTrace = stackTrace, ctx = ctx}, false, false)
        { }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
            public string clientOS;
            public string clientVersion;
            public string logString;
            public string stackTrace;
            public string ctx;
        }

        public class ReceiveData : ReceiveDataBase
        {
        }
    }
}
