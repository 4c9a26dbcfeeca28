/*
 * Lists the transition kinds, tagging each member with an EnumIntlName that carries a resource key
 * and an English fallback text.
 */
namespace Concept.Utils.Wpf
{
	public enum NavigationControlTransitions
	{
		/// <summary>
		/// None takes the implicit value 0, so an unset field of this type reads as None.
		/// </summary>
		[EnumIntlName("Concept.Utils.Wpf.NavigationControlAnimations.None", "No transition")]
		None,

		[EnumIntlName("Concept.Utils.Wpf.NavigationControlAnimations.Fade", "Fade")]
		Fade,

		[EnumIntlName("Concept.Utils.Wpf.NavigationControlAnimations.SwitchOnRight", "Switch on Right")]
		SwitchOnRight,
		[EnumIntlName("Concept.Utils.Wpf.NavigationControlAnimations.SwitchOnLeft", "Switch on Left")]
		SwitchOnLeft,
		[EnumIntlName("Concept.Utils.Wpf.NavigationControlAnimations.SwitchOnUp", "Switch on Up")]
		SwitchOnUp,
		[EnumIntlName("Concept.Utils.Wpf.NavigationControlAnimations.SwitchOnDown", "Switch on Down")]
		SwitchOnDown,
		[EnumIntlName("Concept.Utils.Wpf.NavigationControlAnimations.SlideUpDown", "Slide Up-Down")]
		SlideUpDown,

		/// <summary>
		/// Members are numbered implicitly in declaration order (0 to 7), so inserting one
		/// renumbers every later member.
		/// </summary>
		[EnumIntlName("Concept.Utils.Wpf.NavigationControlAnimations.SlideLeftRight", "Slide Left-Right")]
		SlideLeftRight
	}
}
