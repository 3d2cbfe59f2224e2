/*
 * Lets bound views re-evaluate one changed item, for example to reapply a filter, without removing
 * and re-adding it.
 */
using System;
using System.Collections.ObjectModel;

namespace DriverUpdater.ViewModels {
	public class FilteredObservableCollection<T> : ObservableCollection<T> {

		public void RefreshFilter(T changedobject) {
			// Passing the same object as both old and new item makes listeners reprocess it where
			// it stands.
			this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Replace, changedobject, changedobject));
		}
	}
}
