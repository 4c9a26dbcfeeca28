/*
 * Keeps localized bindings current: the constructor records each public IntlText-typed property
 * name, then subscribes to language changes, raising a property-changed notification for every
 * recorded name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace Concept.Utils.Wpf
{
	public abstract class IntlControl : ControlNotifyPropertyChanged
	{
		readonly List<string> _intlTexts = new List<String>();

		public IntlControl()
		{
			ConnectIntlText();
			Intl.Dictionnary.SelectedLanguageChanged.Event+=new EventHandler(SelectedLanguageChanged_Event);
		}

		void SelectedLanguageChanged_Event(object sender, EventArgs e)
		{
			UpdateIntlText();
		}

		void ConnectIntlText()
		{
			// GetType() is the runtime subclass, so properties declared by derived controls are
			// included.
			foreach (PropertyInfo p in GetType().GetProperties())
			{
				if (p.PropertyType == typeof(IntlText))
					_intlTexts.Add(p.Name);
			}
		}

		void UpdateIntlText()
		{
			foreach (var propertyName in _intlTexts)
				DoPropertyChanged(propertyName);
		}
	}
}
