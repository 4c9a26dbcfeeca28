using System;
using System.Collections.Generic;
using System.IO;
using Concept.Model;

namespace Concept.Tests.Model
{
    /// <summary>
    /// Test model, declared the way 001 and 009 declare theirs: serialized values with defaults,
    /// one value in the "Settings" subject, auto-created children, lists and links.
    /// </summary>
    [ConceptVisible(true)]
    [IntlConceptName("Concept.Tests.Model.Motor", "Motor")]
    [ConceptCategory("Drives")]
    public class Motor : ConceptComponent
    {
        [ConceptSerialized, ConceptDefaultValue(1500.0)]
        public double Speed { get; set; }

        [ConceptSerialized, ConceptDefaultValue(true)]
        public bool Enabled { get; set; }

        [ConceptSerialized("Settings"), ConceptDefaultValue("none")]
        public string Label { get; set; }
    }

    [ConceptVisible(true)]
    public class Pump : Motor
    {
        [ConceptSerialized, ConceptDefaultValue(3)]
        public int Stages { get; set; }
    }

    [ConceptVisible(true)]
    public class Motors : ConceptDynamicList<Motor>
    {
    }

    [ConceptRoot(true)]
    [ConceptVisible(true)]
    public class Plant : ConceptComponent
    {
        [ConceptSerialized, ConceptDefaultValue("Plant A")]
        public string Title { get; set; }

        [ConceptSerialized]
        public string[] Tags { get; set; }

        /// <summary>Set from the start: a null list is not written, and its load then warns.</summary>
        [ConceptSerialized]
        public List<string> Notes { get; set; } = new List<string>();

        [ConceptAutoCreate]
        public Motor MainMotor { get; protected set; }

        [ConceptAutoCreate]
        public Motors Motors { get; protected set; }

        [ConceptAutoCreate]
        public ConceptStaticList<Motor> Spares { get; protected set; }

        [ConceptAutoCreate]
        public ConceptSingleLink<Motor> Drive { get; protected set; }

        [ConceptAutoCreate]
        public ConceptMultipleLink<Motor> Standby { get; protected set; }
    }

    /// <summary>Subject-enabled: a child declared under a subject is saved only with it.</summary>
    [ConceptVisible(true)]
    public class Cabinet : ConceptComponent
    {
        public override bool IsSubjectEnabled
        {
            get { return true; }
        }

        [ConceptAutoCreate]
        public Motor Fan { get; protected set; }

        [ConceptAutoCreate, ConceptSerialized("Wiring")]
        public Motor Relay { get; protected set; }
    }

    /// <summary>A model type whose constructor fails, as a broken plugin type would.</summary>
    [ConceptFactoryId("Concept.Tests.Broken")]
    public class BrokenMotor : ConceptComponent
    {
        public BrokenMotor()
        {
            throw new InvalidOperationException("no hardware");
        }
    }

    /// <summary>A fresh temp folder, deleted afterwards.</summary>
    public sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ConceptModelTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; private set; }

        public string File(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
