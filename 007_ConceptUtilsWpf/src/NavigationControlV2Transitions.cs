/*
 * Lists the V2 transition kinds, tagging each with an EnumIntlName resource key and an English
 * fallback text.
 */
namespace Concept.Utils.Wpf
{
	public enum NavigationControlV2Transitions
	{
		/// <summary>
		/// None is 0, the default, so an uninitialized value means no transition.
		/// </summary>
		[EnumIntlName("Concept.Utils.Wpf.NavigationControlV2Animations.None", "No transition")]
		None,

		[EnumIntlName("Concept.Utils.Wpf.NavigationControlV2Animations.Fade", "Fade")]
		Fade,

		[EnumIntlName("Concept.Utils.Wpf.NavigationControlV2Animations.SwitchOnRight", "Switch on Right")]
		SwitchOnRight,
		[EnumIntlName("Concept.Utils.Wpf.NavigationControlV2Animations.SwitchOnLeft", "Switch on Left")]
		SwitchOnLeft,
		[EnumIntlName("Concept.Utils.Wpf.NavigationControlV2Animations.SwitchOnUp", "Switch on Up")]
		SwitchOnUp,
		[EnumIntlName("Concept.Utils.Wpf.NavigationControlV2Animations.SwitchOnDown", "Switch on Down")]
		SwitchOnDown,
		[EnumIntlName("Concept.Utils.Wpf.NavigationControlV2Animations.SlideUpDown", "Slide Up-Down")]
		SlideUpDown,

		/// <summary>
		/// SlideLeftRight is 7; the trailing comma is legal C# and adds no member.
		/// </summary>
		[EnumIntlName("Concept.Utils.Wpf.NavigationControlV2Animations.SlideLeftRight", "Slide Left-Right")]
		SlideLeftRight,
	}
}
