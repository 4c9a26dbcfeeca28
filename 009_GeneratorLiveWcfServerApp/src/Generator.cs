/*
 * Abstract base for the generators, exposing Id, Frequency and Mode as invocable members, with
 * SetId and SetFrequency as method forms of the setters. Subclasses override SignalValue, whose
 * base getter throws; in both subclasses only Mode 1 yields a signal.
 */
using System;
using Concept.Model;
using Ocf;

namespace GeneratorLiveWcfServerApp
{
    public abstract class Generator : ConceptComponent
    {
        [Invocable]
        public string Id { get; set; }

        [Invocable]
        public void SetId(string id)
        {
            Id = id;
        }

        [Invocable, ConceptSerialized, ConceptDefaultValue(1.0)]
        public double Frequency { get; set; }

        [Invocable]
        public void SetFrequency(double frenquency)
        {
            Frequency = frenquency;
        }

        [Invocable, ConceptSerialized, ConceptDefaultValue(1)]
        public int Mode { get; set; }

        [Invocable]
        public virtual double SignalValue
        {
            get { throw new NotImplementedException(""); }
        }
    }
}
