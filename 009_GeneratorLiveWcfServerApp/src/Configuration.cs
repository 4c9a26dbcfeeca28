/*
 * Root component of the served tree. Program adds the generators to its Generators list; this
 * class never assigns that property itself.
 */
using Concept.Model;
using Concept.Ocf;
using Ocf;

namespace GeneratorLiveWcfServerApp
{
	[ConceptLargeImage(typeof(Configuration), "Images/Configuration32x32.png")]
	[ConceptSmallImage(typeof(Configuration), "Images/Configuration16x16.png")]
	[IntlConceptName("GeneratorLiveWcfServerApp.Configuration.Name", "Root.Configuration")]
	[ConceptVisible(true)]
	public class Configuration : ConceptComponent
	{
		[ConceptAutoCreate]
		public Generators Generators { get;  private set; }
    }
}
