/*
 * Covers what preset, save/recall and a measurement start do to the instrument state. Each test
 * runs in a fresh Instrument whose settings change the device.
 */
using Agilent.SA.Application.ResourceCatalog.files.Common;
using Xunit;

namespace IQAnalyzer.Tests
{
    public class StateTests
    {
        [Fact]
        public void PresetDisablesThePreampWhereTheDeviceHasNone()
        {
            // With PreampMaxFreq at 0, gain on after a preset fails with error -221 and the
            // no-preamp message, and the query still returns 0.
            using (var instrument = new Instrument("PreampMaxFreq", "0"))
            {
                instrument.Scpi("*RST");
                instrument.Scpi(":POW:GAIN ON");
                Assert.Contains("error -221: " + CommonResources.NoPreamp, instrument.Output);
                Assert.Equal("0", instrument.Scpi(":POW:GAIN?"));
            }
            // With default settings the same commands succeed, so the failure above comes only
            // from the changed setting.
            using (var instrument = new Instrument())
            {
                instrument.Scpi("*RST");
                instrument.Scpi(":POW:GAIN ON");
                Assert.Equal("1", instrument.Scpi(":POW:GAIN?"));
            }
        }

        [Fact]
        public void RecallMovesTheNarrowPathToTheWidebandOne()
        {
            using (var instrument = new Instrument())
            {
                instrument.Scpi(":IFP:AUTO OFF");
                instrument.Scpi(":IFP NARROW");
                instrument.Scpi("*SAV 1");
                instrument.Scpi(":IFP AUTO");
                instrument.Scpi("*RCL 1");
                // The state was saved with Narrow, and Auto was set in between, yet the recall
                // yields UNEXTENDED.
                Assert.Equal("UNEXTENDED", instrument.Scpi(":IFP?"));
            }
        }

        [Fact]
        public void StartAfterSwitchPutsCombinedIFOutOnIFIOOut()
        {
            using (var instrument = new Instrument("ExternalDifConnected", "true"))
            {
                instrument.Scpi(":CONF:WAV");
                Assert.Equal("Auto", instrument.Scpi(":IFP?"));
                // With an external DIF connected, the path stays Auto under WAV. Selecting
                // SECONDIF for the aux IF output makes the next SPEC start set the path to
                // IFIOOut.
                instrument.Scpi(":OUTP:AUX:IF SECONDIF");
                instrument.Scpi(":CONF:SPEC");
                Assert.Equal("IFIOOut", instrument.Scpi(":IFP?"));
            }
        }
    }
}
