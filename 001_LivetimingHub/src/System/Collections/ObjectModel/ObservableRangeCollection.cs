using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System;

namespace System.Collections.ObjectModel
{
	/// <summary>
	/// Implementation of a dynamic data collection based on ObservableCollection,
	/// but with range operations support.
	/// </summary>
	public class ObservableRangeCollection<T> : ObservableCollection<T>
	{
		/// <summary>
		/// Raised for Count only when the number of items changed; see NotifyProperties.
		/// </summary>
		private const string CountName = nameof(Count);
		/// <summary>
		/// Property name that list bindings watch to refresh values read through the indexer.
		/// </summary>
		private const string IndexerName = "Item[]";

		/// <summary>
		/// Initializes a new instance of the ObservableRangeCollection class.
		/// </summary>
		public ObservableRangeCollection() : base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the ObservableRangeCollection class that contains
		/// elements copied from the specified collection and has sufficient capacity
		/// to accommodate the number of elements copied.
		/// </summary>
		/// <param name="collection">The collection whose elements are copied to the new list.</param>
		public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
		{
		}

		/// <summary>
		/// Adds the elements of the specified collection to the end of the ObservableCollection(Of T).
		/// </summary>
		public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
		{
			// Only Add and Reset are accepted; any other mode falls through to the throw below.
			switch(notificationMode)
			{
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Reset:
					if(collection == null)			
						throw new ArgumentNullException(nameof(collection));
				
					// Materialise the input once so a lazy sequence is not enumerated twice.
					var enumerable = collection as T[] ?? collection.ToArray();
					var c = collection as ICollection<T>;
					if(c != null)
					{
						// Empty input returns without raising any event or property change.
						if(c.Count == 0)
							return;
					}
					else
					{
						if(!enumerable.Any())
							return;
				
						c = new List<T>(enumerable);
					}

					// Throws if a CollectionChanged handler modifies the collection while it is
					// being notified.
					CheckReentrancy();
				
					// Index of the first new item in the Add event, e.g. 3 existing items plus 2
					// added gives start index 3.
					int startIndex = Count;
			
					var itemsAdded = enumerable.ToList();	
					// Writing to Items skips InsertItem, so no per-item events fire; one event is
					// raised below.
					foreach( var i in itemsAdded)
						Items.Add(i);
			
					NotifyProperties();
				
					if(notificationMode == NotifyCollectionChangedAction.Reset)
					{
						OnCollectionReset();
						return;
					}
				
					var list = c as IList ?? c.ToList();
					OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, list, startIndex));
					return;
			}
			
			throw new ArgumentException("Mode must be either Add or Reset for AddRange.", nameof(notificationMode));
		}

		/// <summary>
		/// Removes all elements from the ObservableCollection(Of T).
		/// </summary>
		protected override void ClearItems()
		{
			// Skips the Reset event when the collection is already empty.
			if(Count > 0)
				base.ClearItems();
		}

    		/// <summary>
		/// Removes the first occurence of each item in the specified collection from the ObservableCollection(Of T).
		/// NOTE: with notificationMode = Remove, removed items starting index is saved only for the first item in the collection
		/// </summary>
		public virtual void RemoveRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Remove)
		{
			switch(notificationMode)
			{
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Reset:
					if(collection == null)			
						throw new ArgumentNullException(nameof(collection));
				
					if(Count == 0)
						return;
				
					{
						if(collection is ICollection<T> { Count:0 })
							return;
					}
				
					var enumerable = collection as T[] ?? collection.ToArray();
					if(!enumerable.Any())
						return;

					CheckReentrancy();
				
					if(notificationMode == NotifyCollectionChangedAction.Reset)
					{
						foreach(var i in enumerable.ToList())
							Items.Remove(i);
                    
						OnCollectionReset();
						NotifyProperties();
					
						return;
					}
				
					// Consecutive removals are grouped into one Remove event per run, keyed by
					// start index. E.g. [a,b,c,d] minus b,c: b leaves index 1, then c shifts to
					// index 1 and joins it, giving one event with [b,c] at 1.
					var removed = new Dictionary<int, List<T>>();
					foreach(var item in enumerable.ToList()) 
					{
						int index = base.IndexOf(item);
						
						// Items not present are skipped; each listed entry removes only its first
						// occurrence.
						if(index < 0)
							continue;
						
						Items.RemoveAt(index);
						if(removed.TryGetValue(index, out var list))
							list.Add(item);
						else 
							removed[index] = new List<T> {item};
					}
				
					// When nothing is left, a single Reset replaces the per-run events.
					if(Count == 0)
						OnCollectionReset();
				
					else
					{
						foreach(var kvp in removed.ToList())
							OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, kvp.Value as IList, kvp.Key));
					}
				
					NotifyProperties();
				
					return;
			}
			
			throw new ArgumentException("Mode must be either Remove or Reset for RemoveRange.", nameof(notificationMode));
		}


		/// <summary>
		/// Clears the current collection and replaces it with the specified item.
		/// </summary>
		public void Replace(T item) => ReplaceRange(new[] {item});

		/// <summary>
		/// Clears the current collection and replaces it with the specified collection.
		/// </summary>
		public void ReplaceRange(IEnumerable<T> collection, bool reset = false)
		{
			if(collection == null)			
				throw new ArgumentNullException(nameof(collection));
			
			var enumerable = collection as T[] ?? collection.ToArray();

			var list = collection as IList<T>;
			
			if(list != null)
			{
				if(collection is IList<T> { Count: 0 })
				{
					Clear();
					return;
				}
			}
			else
			{
				if(!enumerable.Any())
				{
					Clear();
					return;
				}

				list = new List<T>(enumerable);
			}
				

			CheckReentrancy();
			
			// Reset mode raises one Reset event; AddRange also raises the property changes.
			if(reset)
			{
				Items.Clear();
				AddRange(enumerable, NotifyCollectionChangedAction.Reset);
			}
			else
			{
				int previousCount = Count;
			
				var itemCount = list.Count;
				// Diffs by position: equal items stay, differing ones raise Replace, then the tail
				// is removed or appended in one event and the loop stops. E.g. [a,b,c] to [a,x]
				// gives Replace b→x at 1, then Remove [c] at 2.
				for(int i = 0; i < Math.Max(Count, itemCount); i++)
				{
					if(i < Count && i < itemCount)
					{
						var localItem = this[i];
						var externalItem = list[i];
						
						if(!Equals(localItem, externalItem))
						{
							Items[i] = externalItem;
							OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, externalItem, localItem, i));
						}
                    
						continue;
					}
					
					if(Count > itemCount)
					{
						// Popping from the end into a stack makes ToList return removed items in
						// their original order.
						var removed = new Stack<T>();
                    
						for(int j = Count - 1; j >= i; j--)
						{
							removed.Push(this[j]);
							Items.RemoveAt(j);
						}
                    
						OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed.ToList(), i));
					}
					else
					{
						var added = new List<T>();
						for(int j = i; j < list.Count; j++)
						{
							T item = list[j];
							Items.Add(item);
							added.Add(item);
						}
                    
						OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, i));
					}
				
					break;
				}
			
				// Count is announced only when the length changed; the indexer always is.
				NotifyProperties(Count != previousCount);
			}
		}

		
		/// <summary>
		/// Raises the CollectionChanged event with a Reset action.
		/// </summary>
		private void OnCollectionReset() => OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		
		private void NotifyProperties(bool count = true)
		{
			if(count) OnPropertyChanged(new PropertyChangedEventArgs(CountName));
			OnPropertyChanged(new PropertyChangedEventArgs(IndexerName));
		}
	}
}
