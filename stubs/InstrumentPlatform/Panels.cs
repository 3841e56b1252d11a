// Stand-in for the instrument platform: the front panel's soft panels. A panel holds its settings;
// the host shows what the mode setup panel is given.
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.SA.Application;
using Agilent.SA.Applications;
using Keysight.SA.Data;

namespace Agilent.SA.Application.Controls
{
    public class SoftPanel { }

    public class PanelButton
    {
        public bool Visible { get; set; } = true;
        public string SupplementalText { get; set; }
    }

    public class ModeSetupPanelBaseInfo { public int HelpContext { get; set; } }

    public class ModeSetupPanelInfoIFPath : ModeSetupPanelBaseInfo { }

    public class SoftPanelActivationInfo
    {
        internal readonly Type PanelInfoType;
        internal readonly object[] Handlers;

        public SoftPanelActivationInfo(Type panelInfoType, object[] handlers)
        {
            PanelInfoType = panelInfoType;
            Handlers = handlers;
        }
    }

    public static class PanelBase
    {
        public static readonly Hashtable AppPanelProvider = new Hashtable { { typeof(RecallPanel), new RecallPanel() } };

        // The host's display of a panel.
        internal static Action<ModeSetupPanelBaseInfo> Show;

        /// <summary>Creates the panel info, hands it to the handlers as sender, and shows the panel.</summary>
        public static void SetContext(SoftPanelActivationInfo info)
        {
            var panelInfo = (ModeSetupPanelBaseInfo)Activator.CreateInstance(info.PanelInfoType);
            foreach (EventHandler handler in info.Handlers)
                handler(panelInfo, EventArgs.Empty);
            Show?.Invoke(panelInfo);
        }
    }
}

namespace Agilent.SA.Applications
{
    public class RecallPanel : Agilent.SA.Application.Controls.SoftPanel
    {
        public Agilent.SA.Application.Controls.PanelButton TraceUpdateButton { get; } = new Agilent.SA.Application.Controls.PanelButton();
        public Agilent.SA.Application.Controls.PanelButton StateButton { get; } = new Agilent.SA.Application.Controls.PanelButton();
    }
}

namespace Agilent.SA.AppCommon
{
    using Agilent.SA.Application.Controls;

    public class SoappExportPanel : SoftPanel
    {
        public SoappExportPanel(IDataDictionary data, IApplication app, bool export) { }
    }

    public class ImportDataBasePanel : SoftPanel
    {
        public ImportDataBasePanel(IDataDictionary data) { }
        public PanelButton InputCorrectionButton { get; } = new PanelButton { Visible = false };
        public List<PanelButton> OneOfNButtonList { get; } = new List<PanelButton>();
    }
}
