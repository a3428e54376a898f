using System.ComponentModel;

namespace Galdelin.Valroren.Pro.Core.Models
{
	/// <summary>
	/// Setters raise change notifications by hand through RaisePropertyChanged.
	/// </summary>
	public class BaseModel : INotifyPropertyChanged
	{
		public int Id { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
	}
}
