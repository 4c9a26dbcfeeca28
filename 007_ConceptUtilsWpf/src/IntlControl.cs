/*
 * Tracks which public properties of the concrete control are of type IntlText and raises
 * PropertyChanged for each of them whenever the shared dictionary's selected language changes.
 * Bindings to those properties then re-read their text in the new language.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Xaml;
using System.Xml.Serialization;

namespace Concept.Utils.Wpf
{
    public abstract class IntlControl : ControlNotifyPropertyChanged
    {
        private readonly List<string> _intlTexts = new List<string>();

        public IntlControl()
        {
            ConnectIntlText();
            Intl.Dictionnary.SelectedLanguageChanged.Event += SelectedLanguageChanged_Event;
        }

        void SelectedLanguageChanged_Event(object sender, EventArgs e)
        {
            UpdateIntlText();
        }

        private void ConnectIntlText()
        {
            PropertyInfo[] infos = GetType().GetProperties();
            foreach (PropertyInfo info in infos)
            {
                // Only properties declared exactly as IntlText are matched. A property typed as a
                // subclass or as object is not refreshed.
                if (info.PropertyType == typeof(IntlText))
                {
                    _intlTexts.Add(info.Name);
                }
            }
        }

        private void UpdateIntlText()
        {
            foreach (string propertyName in _intlTexts)
            {
                DoPropertyChanged(propertyName);
            }
        }
    }
}
