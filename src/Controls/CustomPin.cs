/*
 * Map pin with an integer Id, a Name and an Image string. Each property raises PropertyChanged
 * only when its value actually changes. Strings are compared ordinally, so a change in letter case
 * counts as a change.
 */
using Xamarin.Forms.Maps;

namespace Galdelin.Valroren.Pro.Core.Controls
{
    public class CustomPin : Pin
    {
        int id;
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                if (id == value)
                {
                    return;
                }
                id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (string.Equals(name, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// CustomMap copies this value into the pin's Address when the pin arrives through its
        /// CustomPins collection.
        /// </summary>
        string image;
        public string Image
        {
            get
            {
                return image;
            }
            set
            {
                if (string.Equals(image, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                image = value;
                OnPropertyChanged(nameof(Image));
            }
        }
    }
}
