/*
 * Sine generator whose value is computed on every read from a timer started in the constructor, so
 * reads at different moments give different values.
 */
using System;
using Concept.Model;
using Concept.Utils;
using Ocf;

namespace GeneratorLiveWcfServerApp
{
    [ConceptVisible(true)]
    [ConceptFactoryId("GeneratorModel.GeneratorSinus")]
    public class GeneratorSinus : Generator
    {
        readonly UpTimer _timer;

        public GeneratorSinus()
        {
            _timer = new UpTimer();
            _timer.Start();
        }

        [Invocable, ConceptDefaultValue(10.0), ConceptSerialized]
        public double Amplitude { get; set; }

        [Invocable, ConceptSerialized]
        public double Offset { get; set; }

        [Invocable]
        public override double SignalValue
        {
            get
            {
                if (Mode == 1)
                {
                    // Worked example with Amplitude 10, Frequency 1, Offset 0 and _timer.Time 250:
                    // 2π·1·250/1000 = π/2, sin = 1, result 10. Any Mode other than 1 returns 0.
                    return Amplitude * Math.Sin(2f * Math.PI * Frequency * _timer.Time / 1000) + Offset;
                }
                return 0;
            }
        }
    }
}
