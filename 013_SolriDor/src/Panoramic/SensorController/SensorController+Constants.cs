/*
 * Characters and key prefixes for a line-based text protocol in which each line is KEY=value ended
 * by CR LF. Request and response keys are kept in separate classes. The response parsers match
 * lines by StartsWith on these prefixes and take the value after EQUAL.
 */
using System;

namespace SolriDor.Panoramic.SensorController
{
   public static class P500MessageDelimiter
   {
      public static Char CR = Convert.ToChar(0x0D);
      public static Char LF = Convert.ToChar(0x0A);

      public static Char EQUAL = Convert.ToChar(0x3D);

      public static string LINEEND = "\r\n";
   }

   public static class P500RequestHeader
   {
      public static string ID = "ID=";
      public static string IP = "IP=";
      public static string PORT = "PORT=";
      public static string CMD = "CMD=";
      public static string MODE = "MODE=";
      public static string NAME = "NAME=";
      /// <summary>
      /// Requests use "VAL=" while responses use "VALUE=", so neither constant can stand in for the
      /// other.
      /// </summary>
      public static string VALUE = "VAL=";
   }

   public static class P500ResponseHeader
   {
      public static string ID = "ID=";
      public static string CMD = "CMD=";
      public static string LEN = "LEN=";

      public static string STATE = "STATE=";
      public static string ERROR = "ERR=";
      public static string SENSOR = "SENSOR=";

      public static string NAME = "NAME=";
      public static string VALUE = "VALUE=";
      public static string AEC = "AEC=";

      public static string TIMESTAMP = "TIMESTAMP=";
   }
}
