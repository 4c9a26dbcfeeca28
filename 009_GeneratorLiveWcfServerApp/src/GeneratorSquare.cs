/*
 * Square generator that switches between HighLevel and LowLevel. The switch follows a cosine of
 * the time read from a timer started in the constructor.
 */
using System;
using Concept.Model;
using Concept.Utils;
using Ocf;

namespace GeneratorLiveWcfServerApp
{
    [ConceptVisible(true)]
    [ConceptFactoryId("GeneratorModel.GeneratorSquare")]
    public class GeneratorSquare : Generator
    {
        readonly UpTimer _timer;

        public GeneratorSquare()
        {
            _timer = new UpTimer();
            _timer.Start();
        }

        [Invocable, ConceptSerialized, ConceptDefaultValue(10.0)]
        public double HighLevel { get; set; }

        [Invocable, ConceptSerialized]
        public double LowLevel { get; set; }

        [Invocable]
        public override double SignalValue
        {
            get
            {
                if (Mode == 1)
                {
                    // The sign of the cosine picks the level. With Frequency 1, Time 0 gives cos 0
                    // = 1, so HighLevel, and Time 500 gives cos π = -1, so LowLevel. A cosine of
                    // exactly zero also gives LowLevel.
                    return Math.Cos(2f * Math.PI * Frequency * _timer.Time / 1000) > 0 ? HighLevel : LowLevel;
                }
                return 0;
            }
        }
    }
}
