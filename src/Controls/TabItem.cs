/*
 * Bindable model for one tab, holding its position, caption, optional icon glyph and font, and
 * selection state. Setters raise PropertyChanged only on a real change. Derived properties are
 * raised alongside the property they depend on, so bound views refresh them too. Tapping goes
 * through the TabSelected callback, which the owner assigns.
 */
using System;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.ViewModels;

namespace Galdelin.Valroren.Pro.Core.Controls
{
    public class TabItem : NotifyPropertyChangedHandler
    {
        private int _index;
        private string _name, _iconText;
        private IconFont _iconFont;
        /// <summary>
        /// TabView calls this without a null check, so it must be assigned before the tab can be
        /// tapped.
        /// </summary>
        public Action<TabItem> TabSelected;
        
        public int Index
        {
            get => _index;
            set
            {
                if (_index == value)
                    return;
                _index = value;
                RaisePropertyChanged();
            }
        }
        
        public string Text
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                RaisePropertyChanged();
            }
        }

        public string IconText
        {
            get => _iconText;
            set
            {
                if (string.Equals(_iconText, value, StringComparison.Ordinal))
                    return;
                _iconText = value;
                // IsIconVisible has no backing field, so the setter must raise it here or bound
                // views keep the old visibility.
                RaisePropertyChanged(nameof(IsIconVisible));
                RaisePropertyChanged();
            }
        }
        
        public IconFont IconFont
        {
            get => _iconFont;
            set
            {
                if (_iconFont == value)
                    return;
                _iconFont = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Both null and empty text hide the icon.
        /// </summary>
        public bool IsIconVisible => !string.IsNullOrEmpty(IconText);

        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                // Opacity is derived from IsSelected, so it is raised together with it.
                RaisePropertyChanged(nameof(Opacity));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A selected tab is fully opaque and an unselected one is at half opacity.
        /// </summary>
        public double Opacity => IsSelected ? 1 : 0.5;
    }
}
