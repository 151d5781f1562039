// Stand-in for the iRay detector .NET SDK (iDetector) used for the Pluto intraoral sensor. No
// detector exists here: Create needs an existing work directory, connecting (command 2) succeeds,
// and one second later the detector reports one exposure (event 1001) carrying a plain generated
// 16-bit image and the model name. Attributes are kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace iDetector
{
    public delegate void SdkCallbackHandler(int nEventID, int nEventLevel, string pszMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam);

    public static class iErrorCode
    {
        public const int SDK_ERROR_CODE_OK = 0;
        public const int SDK_ERROR_CODE_ASYNC_HANDLE = 1;
        public const int SDK_ERROR_CODE_INVALID_PARAM = 3;
        public const int SDK_ERROR_CODE_NOT_CONNECTED = 6;
        public const int XDR_ERROR_CODE_SCANNER_UNCONNECT = 1013;
    }

    public struct AttrResult
    {
        public int nVal;
        public float fVal;
        public string strVal;
    }

    public struct ErrorInfo
    {
        public int nCode;
        public string strName;
        public string strDescription;
    }

    public static class SdkInterface
    {
        public static int GetErrInfo(int code, ref ErrorInfo info)
        {
            info.nCode = code;
            info.strName = "Err" + code;
            info.strDescription = code == iErrorCode.XDR_ERROR_CODE_SCANNER_UNCONNECT ? "[Detector not connected]"
                : code == iErrorCode.SDK_ERROR_CODE_NOT_CONNECTED ? "[Not connected]" : $"[Error {code}]";
            return iErrorCode.SDK_ERROR_CODE_OK;
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct IRayVarData
    {
        public int nVal;
        public float fVal;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string strVal;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct IRayVar
    {
        public int vt;
        public IRayVarData val;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct IRayVariantMapItem
    {
        public int nMapKey;
        public IRayVar varMapVal;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct IRayVariantMap
    {
        public int nItemCount;
        public IntPtr pItems;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct IRayImage
    {
        public int nWidth;
        public int nHeight;
        public int nBytesPerPixel;
        public IntPtr pData;
        public IRayVariantMap propList;
    }

    public static class SdkParamConvertor<T> where T : struct
    {
        public static void IntPtrToStructArray(IntPtr pointer, ref T[] items)
        {
            int size = Marshal.SizeOf(typeof(T));
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = (T)Marshal.PtrToStructure(pointer + i * size, typeof(T));
            }
        }
    }

    public class Detector : IDisposable
    {
        private const int CmdConnect = 2, CmdDisconnect = 3, CmdSetCorrectOption = 6, CmdWriteUserRom = 2002;
        private const int AttrState = 5003, AttrCorrectOption = 5022, AttrUserRom = 2019, AttrUserRomToWrite = 2506, AttrSerial = 3062;
        private const int StateReady = 4, StateUnknown = 0;
        private const int Width = 1000, Height = 1300;

        private readonly Dictionary<int, AttrResult> _attributes = new Dictionary<int, AttrResult>();
        private SdkCallbackHandler _callback;

        public int Create(string workDirectory, SdkCallbackHandler callback)
        {
            if (!Directory.Exists(workDirectory))
            {
                return iErrorCode.SDK_ERROR_CODE_INVALID_PARAM;
            }

            _callback = callback;
            _attributes[AttrState] = new AttrResult { nVal = StateUnknown };
            _attributes[AttrSerial] = new AttrResult { strVal = "PLUTO-STANDIN" };
            return iErrorCode.SDK_ERROR_CODE_OK;
        }

        public int SyncInvoke(int command, int timeout) => SyncInvoke(command, 0, timeout);

        public int SyncInvoke(int command, int parameter, int timeout)
        {
            switch (command)
            {
                case CmdConnect:
                    _attributes[AttrState] = new AttrResult { nVal = StateReady };
                    new Thread(Expose) { IsBackground = true }.Start();
                    return iErrorCode.SDK_ERROR_CODE_OK;
                case CmdSetCorrectOption:
                    _attributes[AttrCorrectOption] = new AttrResult { nVal = parameter };
                    return iErrorCode.SDK_ERROR_CODE_OK;
                case CmdWriteUserRom:
                    _attributes[AttrUserRom] = Attribute(AttrUserRomToWrite);
                    return iErrorCode.SDK_ERROR_CODE_OK;
                default:
                    return Invoke(command);
            }
        }

        public int Invoke(int command)
        {
            if (command == CmdDisconnect)
            {
                _attributes[AttrState] = new AttrResult { nVal = StateUnknown };
            }

            return iErrorCode.SDK_ERROR_CODE_OK;
        }

        public int GetAttr(int attribute, ref AttrResult result)
        {
            result = Attribute(attribute);
            return iErrorCode.SDK_ERROR_CODE_OK;
        }

        private AttrResult Attribute(int attribute) => _attributes.TryGetValue(attribute, out AttrResult result) ? result : new AttrResult();

        public int SetAttr(int attribute, int value)
        {
            _attributes[attribute] = new AttrResult { nVal = value };
            return iErrorCode.SDK_ERROR_CODE_OK;
        }

        /// <summary>Reports one exposure with a 16-bit little-endian gradient and the model name.</summary>
        private void Expose()
        {
            Thread.Sleep(1000);
            if (Attribute(AttrState).nVal != StateReady)
            {
                return;
            }

            var pixels = new byte[Width * Height * 2];
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    int value = 4000 + (x + y) * 40;
                    pixels[(y * Width + x) * 2] = (byte)value;
                    pixels[(y * Width + x) * 2 + 1] = (byte)(value >> 8);
                }
            }

            var item = new IRayVariantMapItem { nMapKey = 272, varMapVal = new IRayVar { vt = 3, val = new IRayVarData { strVal = "Pluto0001X" } } };
            IntPtr data = Marshal.AllocHGlobal(pixels.Length);
            IntPtr items = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IRayVariantMapItem)));
            IntPtr image = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IRayImage)));
            try
            {
                Marshal.Copy(pixels, 0, data, pixels.Length);
                Marshal.StructureToPtr(item, items, false);
                Marshal.StructureToPtr(new IRayImage { nWidth = Width, nHeight = Height, nBytesPerPixel = 2, pData = data, propList = new IRayVariantMap { nItemCount = 1, pItems = items } }, image, false);
                _callback?.Invoke(1001, 0, "Image", 0, 0, Marshal.SizeOf(typeof(IRayImage)), image);
            }
            finally
            {
                Marshal.DestroyStructure(items, typeof(IRayVariantMapItem));
                Marshal.FreeHGlobal(image);
                Marshal.FreeHGlobal(items);
                Marshal.FreeHGlobal(data);
            }
        }

        public void Dispose()
        {
            _callback = null;
        }
    }
}
