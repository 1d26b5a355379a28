/*
 * Holds an ordered list of items and calls DataChanged on each registered consumer with a flag and
 * an item index, or -1 when the whole list changed. Filter builds a second list of accepted items,
 * which adding and removing keep in step and VisibleArray returns in place of the full list until
 * a null filter clears it.
 */
namespace JalvoVan.Framework {
    public class MDataProvider<T> {
		/// <summary>
		/// Flags passed to DataChanged: CLEAN after whole-list changes (clear, sort, filter),
		/// REBUILD after one item is added or removed, REFRESH when items change without the list
		/// changing.
		/// </summary>
		public static int DATA_CLEAN = 1;
		public static int DATA_REBUILD = 2;
		public static int DATA_REFRESH = 3;

		private ArrayList<T> mData;
	
		private ArrayList<T> mFiltered;
		/// <summary>
		/// Created on the first AddConsumer, so removal and dispatch return early while it is null.
		/// </summary>
		private ArrayList<IDataConsumer> mConsumer = null;
		private object mFilterValue;
		private IDataFilter<T> mFilter;

		public MDataProvider() 
		{
			mData = new ArrayList<T>();
		}

		public object FilterValue() {
			return mFilterValue;
		}

		public void AddConsumer(IDataConsumer consumer) {
			if (mConsumer == null) {
				mConsumer = new ArrayList<IDataConsumer>();
			}
			mConsumer.add(consumer);
		}

		public void RemoveConsumer(IDataConsumer consumer) {
			if (mConsumer == null) {
				return;
			}
			mConsumer.remove(consumer);
		}

		public void DispatchConsumer(int flag, int index) 
		{
			if (mConsumer == null) {
				return;
			}
			for (int i = 0, count = mConsumer.size(); i < count; i++) 
			{
				mConsumer.get(i).DataChanged(flag, index);
			}
		}

		public void Add(T value)
		{
			mData.add(value);
			if (mFiltered != null && mFilter.FilterData(mFilterValue, value))
			{
				mFiltered.add(value);
			}
			// The index is that of the new item in the visible list, always the last position, e.g.
			// 3 after adding to three items, or -1 when the filter hides it.
			DispatchConsumer(MDataProvider<T>.DATA_REBUILD, VisibleArray().LastIndexOf(value));
		}
        
		public T GetAt(int index)
		{
			return mData.get(index);
		}

		public void Refresh(T data)
		{
		    // The index comes from the visible list, so while a filter is active it is the item's
		    // position among the filtered items.
		    DispatchConsumer(MDataProvider<T>.DATA_REFRESH, this.VisibleArray().IndexOf(data));
        }

        public void Refresh(int index)
        {
            DispatchConsumer(MDataProvider<T>.DATA_REFRESH, index);
        }

        public void Refresh()
        {
            DispatchConsumer(MDataProvider<T>.DATA_REFRESH, -1);
        }


        public void RemoveAt(int index)
		{
			T value = mData.get(index);
			mData.remove(index);
			if (mFiltered != null)
			{
				index = mFiltered.IndexOf(value);
				mFiltered.remove(value);
			}
			DispatchConsumer(MDataProvider<T>.DATA_REBUILD, index);
		}

		public void Remove(T value)
		{
			int index = mData.IndexOf(value);
			if (index != -1)
			{
				mData.remove(index);
				if (mFiltered != null)
				{
					index = mFiltered.IndexOf(value);
					mFiltered.remove(value);
				}
				DispatchConsumer(MDataProvider<T>.DATA_REBUILD, index);
			}			
		}

		public void RemoveAll()
		{
			mData.clear();
			if (mFiltered != null)
			{
				mFiltered.clear();
			}
			DispatchConsumer(MDataProvider<T>.DATA_CLEAN, -1);
		}


		public int GetCount() 
		{
			return mData.size();
		}

		public void Sort(System.Comparison<T> comparator)
		{
			mData.Sort(comparator);
			DispatchConsumer(MDataProvider<T>.DATA_CLEAN, -1);
		}

		public void Filter(object value, IDataFilter<T> filter)
		{
			mFilterValue = value;
			mFilter = filter;
			if (filter == null) {
				mFiltered = null;
				DispatchConsumer(MDataProvider<T>.DATA_CLEAN, -1);
				return;
			}

			mFiltered = new ArrayList<T>();
			for (int i = 0, count = mData.size(); i < count; i++) 
			{
				T data = mData.get(i);
				if (filter.FilterData(value, data))
				{
					mFiltered.add(data);
				}
			}
			DispatchConsumer(MDataProvider<T>.DATA_CLEAN, -1);
		}

		public ArrayList<T> VisibleArray()
		{
			if (mFiltered == null)
			{
				return mData;
			}
			return mFiltered;
		}
    }
}
