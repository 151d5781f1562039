/*
 * Command names compared with a response's Command in SC_ResponseMessage.AddMsgBody to pick a body
 * parser; HEARTBEAT, STATUS, CLOSE, GET, CAPTURE, GETPARAM and SETPARAM each select one.
 */
namespace SolriDor.Panoramic.SensorController
{
   public static class SCCommand
   {

      public static string STATUS = "STATUS";
      public static string CLOSE = "CLOSE";
      public static string RESET = "RESET";
      public static string CAPTURE = "CAPTURE";
      public static string GET = "GET";
      public static string GETPARAM = "GETPARAM";
      public static string SETPARAM = "SETPARAM";
      public static string HEARTBEAT = "HEARTBEAT";
      public static string HBSTATUS = "HBSTATUS";
      public static string CANCELCAPTURE = "CANCELCAPTURE";       
      
      /// <summary>
      /// INTERNAL and FATAL, like RESET, HBSTATUS and CANCELCAPTURE, select no parser in
      /// AddMsgBody.
      /// </summary>
      public static string INTERNAL = "INTERNAL";
      public static string FATAL = "FATAL";

   }
}
