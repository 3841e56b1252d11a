/*
 * Drives a full Instrument through SCPI to check the center frequency parameter. Its step keys
 * walk a 1-2-5 sequence that passes through zero into negative values. Its knob step follows the
 * span in the spectrum measurement and the center frequency in the waveform measurement. One value
 * is shared by both measurements, and switching the digital bus on starts a one-minute advisory
 * timer. Each test builds its own Instrument inside a using block, so it is disposed when the test
 * ends.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Keysight.SA.Data;
using Xunit;

namespace IQAnalyzer.Tests
{
    public class CenterFrequencyTests
    {
        /// <summary>
        /// Reads the parameter from whichever measurement is current, so after :CONF:WAV it comes
        /// from the waveform measurement's dictionary.
        /// </summary>
        static IFrequencyParameter CenterFrequency(Instrument instrument)
        {
            return (IFrequencyParameter)instrument.App.CurrentMeasurement.DataDictionary["Center Frequency"];
        }

        [Fact]
        public void StepKeysStepThroughZero()
        {
            using (var instrument = new Instrument())
            {
                var step = CenterFrequency(instrument).StepProvider;
                // The first two elements assign to the captured value, so each result is fed back
                // in as the next start, and the lambda returns three successive steps from one
                // start value.
                Func<double, int, double[]> threeSteps = (value, count) => new[]
                {
                    value = step.GetNextValue(value, count),
                    value = step.GetNextValue(value, count),
                    step.GetNextValue(value, count)
                };
                Assert.Equal(new[] { 20.0, 50, 100 }, threeSteps(10, 1));
                // Going down from 10 lands on 0 rather than on the next sequence value below it,
                // then continues into negative values of -10 and -20.
                Assert.Equal(new[] { 0.0, -10, -20 }, threeSteps(10, -1));
                Assert.Equal(-10, step.GetNextValue(-20, 1));
                Assert.Equal(0, step.GetNextValue(-10, 1));
            }
        }

        [Fact]
        public void KnobStepsBySpanInSpectrumAndByCenterFrequencyInWaveform()
        {
            using (var instrument = new Instrument())
            {
                instrument.Scpi(":FREQ:CENT 1000000000");
                instrument.Scpi(":SPEC:FREQ:SPAN 10000000");
                var knob = CenterFrequency(instrument).RpgProvider;
                // Three knob clicks add 150 kHz at a 10 MHz span, so one click is 50 kHz, a
                // two-hundredth of the span.
                Assert.Equal(1e9 + 150e3, knob.GetNextValue(1e9, 3));
                instrument.Scpi(":CONF:WAV");
                // The provider fetched before the switch is reused here, yet one click now adds 5
                // MHz at a 1 GHz center, a two-hundredth of the center frequency. So the provider
                // must look at the current measurement each time it is called.
                Assert.Equal(1e9 + 5e6, knob.GetNextValue(1e9, 1));
            }
        }

        [Fact]
        public void BothMeasurementsShareOneCenterFrequency()
        {
            using (var instrument = new Instrument())
            {
                instrument.Scpi(":FREQ:CENT 2500000000");
                instrument.Scpi(":CONF:WAV");
                // The reply is compared as a plain integer string, with no exponent and no
                // decimals.
                Assert.Equal("2500000000", instrument.Scpi(":FREQ:CENT?"));
            }
        }

        [Fact]
        public void DigitalBusRunsTheStreamingAdvisoryEachMinute()
        {
            using (var instrument = new Instrument())
            {
                // The timer is a private field of the application reached by reflection, so
                // renaming that field breaks this test.
                var timer = (Timer)instrument.App.GetType().GetField("m_StreamingTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(instrument.App);
                instrument.Scpi(":OUTP:DBUS ON");
                Assert.True(timer.Enabled);
                Assert.Equal(60000, timer.Interval);
                // Calls Timer's protected OnTick directly, which raises Tick once without waiting
                // out the 60 s interval.
                typeof(Timer).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(timer, new object[] { EventArgs.Empty });
                Assert.Contains("advisory: Digital bus (streaming) is on", instrument.Output);
                instrument.Scpi(":OUTP:DBUS OFF");
                Assert.False(timer.Enabled);
            }
        }
    }
}
