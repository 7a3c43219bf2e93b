/*
 * Raises PropertyChanged for the named property so that bound views refresh; with no subscribers
 * the call does nothing, and subclasses may override it.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
	[DataContract]
	public class NotifyBase : INotifyPropertyChanged
	{	
		// INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string name)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
