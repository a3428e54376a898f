using System.ComponentModel;

namespace Galdelin.Valroren.Pro.Core.Models
{
	/// <summary>
	/// PropertyChanged.Fody weaves change notifications into the setters of INotifyPropertyChanged
	/// types, so the event is not raised by hand.
	/// </summary>
	public class BaseModel : INotifyPropertyChanged
	{
		public int Id { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
	}
}
