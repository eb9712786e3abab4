/*
 * Base view model that reports property changes to bindings and holds a busy flag; setting IsBusy
 * to a new value raises PropertyChanged first, then IsBusyChanged.
 */
using System;
using System.ComponentModel;

namespace MilaVan
{
	public class BaseViewModel : INotifyPropertyChanged
	{


		private bool isBusy;

		public BaseViewModel()
		{

		}

		public bool IsBusy
		{
			get
			{
				return isBusy;
			}
			set
			{
				// Assigning the current value returns early, so neither event fires for a repeated
				// value.
				if (value != isBusy)
				{
					isBusy = value;
					RaisePropertyOnChanged("IsBusy");
					OnIsBusyChanged();
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void RaisePropertyOnChanged(string propertyName)
		{
			var handleEvent = PropertyChanged;
			if (handleEvent != null)
				handleEvent(this, new PropertyChangedEventArgs(propertyName));
		}

		public event EventHandler IsBusyChanged;

		protected virtual void OnIsBusyChanged()
		{
			if (IsBusyChanged != null)
				IsBusyChanged(this, EventArgs.Empty);
		}

	}
}
