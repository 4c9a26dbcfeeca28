using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Sequential layout keeps the four fields in declared order, so keep left, right, top, bottom
	/// as they are.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct MARGINS
	{
		public int cxLeftWidth;
		public int cxRightWidth;
		public int cyTopHeight;
		public int cyBottomHeight;
	}

	/// <summary>
	/// BYCOMMAND and ENABLED are both zero, so a flag test for either is always true; test GRAYED
	/// or DISABLED instead.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
	[Flags]
	internal enum MF : uint
	{
		/// <summary>
		/// Specifies that the menu item does not exist.
		/// </summary>
		DOES_NOT_EXIST = 0xFFFFFFFF,
		/// <summary>
		/// Uses the menu identifier to identify the menu item.
		/// </summary>
		BYCOMMAND = 0x00000000,
		/// <summary>
		/// This shares the value 0 with BYCOMMAND, so ToString may print either name for a zero
		/// value.
		/// </summary>
		ENABLED = 0x00000000,
		/// <summary>
		/// Disables the menu item and grays it so that it cannot be selected.
		/// </summary>
		GRAYED = 0x00000001,
		/// <summary>
		/// Disables the menu item so that it cannot be selected, but does not gray it.
		/// </summary>
		DISABLED = 0x00000002
	}

	/// <summary>
	/// Sequential layout keeps x before y, so the field order must not change.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct POINT
	{
		public int x;
		public int y;
	};

	/// <summary>
	/// Values start at 1, so default(RGN) is 0 and matches no member.
	/// </summary>
	internal enum RGN
	{
		AND = 1,
		OR = 2,
		XOR = 3,
		DIFF = 4,
		COPY = 5
	}

	// ReSharper disable InconsistentNaming
	[Flags]
	internal enum SPIF
	{
		/// <summary>
		/// SENDWININICHANGE has the same value as SENDCHANGE, so ToString can print either name for
		/// 0x02.
		/// </summary>
		None = 0,

		/// <summary>
		/// Writes the new system-wide parameter setting to the user profile.
		/// </summary>
		UPDATEINIFILE = 0x01,

		/// <summary>
		/// Broadcasts the WM_SETTINGCHANGE message after updating the user profile.
		/// </summary>
		SENDCHANGE = 0x02,

		/// <summary>
		/// Same as SPIF_SENDCHANGE.
		/// </summary>
		SENDWININICHANGE = 0x02
	}

	/// <summary>
	/// Sequential layout keeps the numerator before the denominator, so the field order must not
	/// change.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct UNSIGNED_RATIO
	{
		public uint uiNumerator;
		public uint uiDenominator;
	}
}
