/*
 * Builds the IF path selection state for the IQ analyzer. It adds an "ExternalDif_Init" flag that
 * starts and defaults to true. It relabels the unextended IF path mode with the fitted wideband IF
 * width. It registers the IF path SCPI commands only when the instrument reports that the path is
 * selectable.
 */
using Keysight.SA.Data;
using Agilent.SA.Measurements;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;

namespace Agilent.SA.IQAnalyzerApplication
{
    public class IQAIFPathSelectionStateFactory : IFPathSelectionStateFactory
    {
        protected IBooleanParameter _extDifInit;

        public IQAIFPathSelectionStateFactory(IDataDictionary data)
            : base(data, false)
        {
            _extDifInit = new BooleanParameter();
            _extDifInit.Key = "ExternalDif_Init";
            // The chained assignment sets both the default and the current value to true.
            _extDifInit.Value = _extDifInit.DefaultValue = true;

            // Both calls run after the base constructor, so they rely on the m_pdb and
            // m_IFPathMode state that the base class holds.
            UpdateUnextendedIFPathDisplayName();
            SetupScpiCommand();
        }

        private void UpdateUnextendedIFPathDisplayName()
        {
            string displayStr = null;
            // The 85 MHz test comes first. If neither width matches, the unextended member keeps
            // its existing display name.
            if (IFPathStateHelpers.IsWBDIF85MHz(m_pdb))
            {
                displayStr = "85 MHz";
            }
            else if (IFPathStateHelpers.IsWBDIF125MHz(m_pdb))
            {
                displayStr = "125 MHz";
            }
            if (displayStr != null)
            {
                //hack to eliminate the extended
                m_IFPathMode.Members[IFPathMode.UNEXTENDED].DisplayName = displayStr;
            }
        }

        protected override void SetupScpiCommand()
        {
            string sense = "[:SENSe]";
            bool ifPathSelectable = m_pdb.SafeGet<bool>("IfPathSelectable");
            if (ifPathSelectable)
            {
                SetScpiCommand(m_IFPathModeAuto, sense + ":IFPath:AUTO", true, true);
                // The SPECtrum and WAVeform forms both alias the same Bwcc parameter, so either
                // command reaches one shared setting.
                SetScpiCommandAlias(m_IFPathBwcc, sense + ":SPECtrum:IFPath");
                SetScpiCommandAlias(m_IFPathBwcc, sense + ":WAVeform:IFPath");
            }
        }
    }
}
