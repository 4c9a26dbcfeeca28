using System.Windows;

namespace Concept.Utils.Wpf
{
	// ReSharper disable InconsistentNaming
	internal enum TouchDoubleEditorStates
	{
		Normal,
		Moving,
	};
}
