// Stand-in for the instrument platform: fast capture on the stand-in device (shared/PLATFORM.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Agilent.SA.Types;
using Common.DR;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;

namespace Agilent.SA.Application
{
    public class FastCaptureCommon
    {
        /// <summary>The captured I/Q points, I and Q interleaved.</summary>
        public static readonly List<float> FastCaptureBuffer = new List<float>();

        public FastCaptureCommon(IDataDictionary data, ArrayManager<float> arrayManager) { }
        public void PrepareResources() { }
        public static void TraceWritelineIf(string text, Thread thread) { }

        public static bool IsFastCaptureHWAvailable(IDataDictionary data)
        {
            return data.SafeGet<Hashtable>("PlatformDatabase").SafeGet<bool>("FastCaptureHW");
        }

        // An upgrade is a purchase.
        public static bool IsFastCaptureAvailableForUpgrade(IDataDictionary data) { return false; }

        /// <summary>Present, and the IF path in use is one the hardware captures on.</summary>
        public static bool IsFastCaptureHWActive(IDataDictionary data)
        {
            var path = (IFPathMode)data.SafeGet<IEnumParameter>("IFPathMode").Value;
            return IsFastCaptureHWAvailable(data) && (path == IFPathMode.Auto || path == IFPathMode.UNEXTENDED);
        }
    }

    public class FastCaptureStateFactory : StateFactory
    {
        public FastCaptureStateFactory(IDataDictionary data, bool available)
        {
            var dictionary = (DataDictionary)data;
            long blockSizeMax = data.SafeGet<Hashtable>("PlatformDatabase").SafeGet<long>("FastCaptureBlockSizeMax");
            dictionary.Put("FastCaptureActivated", new BooleanParameter(), false);
            dictionary.Put("FastCaptureAvailable", new BooleanParameter(), false);
            dictionary.Put("FastCaptureLength", new Int64Parameter { MinValue = 1, MaxValue = long.MaxValue }, 1000L);
            dictionary.Put("FastCaptureBlockSize", new Int64Parameter { MinValue = 1, MaxValue = blockSizeMax }, 1000L);
            dictionary.Put("FastCapturePointer", new Int64Parameter { MinValue = 0, MaxValue = long.MaxValue }, 0L);
            dictionary.Put("FastCaptureDataFormat", new EnumParameter<FastCaptureDataFormatType>(false, null), FastCaptureDataFormatType.Auto);
        }
    }

    public class FastCaptureScpi
    {
        readonly IDataDictionary m_data;
        public FastCaptureScpi(IDataDictionary data) { m_data = data; }
        public event Func<ListValue> OnFCAPtureQuery;

        public void ConnectScpi(ScpiTree tree)
        {
            tree.Add(":FETCh:FCAPture?", null, () => OnFCAPtureQuery().ToString());
            tree.AddParameter("[:SENSe]:FCAPture:LENGth", () => m_data["FastCaptureLength"]);
            tree.AddParameter("[:SENSe]:FCAPture:BLOCk", () => m_data["FastCaptureBlockSize"]);
            tree.AddParameter("[:SENSe]:FCAPture:POINter", () => m_data["FastCapturePointer"]);
            tree.AddParameter("[:SENSe]:FCAPture:FORMat", () => m_data["FastCaptureDataFormat"]);
        }
    }

    public class FastCaptureAvailableDepInfo : DependencyInfo
    {
        readonly IDataDictionary m_data;
        public FastCaptureAvailableDepInfo(IDataDictionary data) { m_data = data; }
        public override void Adjust() { m_data.SafeGet<IBooleanParameter>("FastCaptureAvailable").Value = FastCaptureCommon.IsFastCaptureHWActive(m_data); }
    }

    public class FastCaptureLengthDepInfo : DependencyInfo
    {
        protected IEnumParameter m_FastCaptureDataFormat;
        protected IInt64Parameter m_FastCaptureLength;

        public FastCaptureLengthDepInfo(IDataDictionary data)
        {
            m_FastCaptureDataFormat = data.SafeGet<IEnumParameter>("FastCaptureDataFormat");
            m_FastCaptureLength = data.SafeGet<IInt64Parameter>("FastCaptureLength");
        }
    }

    public class FastCaptureBlockSizeDepInfo : DependencyInfo { public FastCaptureBlockSizeDepInfo(IDataDictionary data) { } }
    public class FastCapturePointerDepInfo : DependencyInfo { public FastCapturePointerDepInfo(IDataDictionary data) { } }
    public class FastCaptureDataFormatDepInfo : DependencyInfo { public FastCaptureDataFormatDepInfo(IDataDictionary data) { } }
}
