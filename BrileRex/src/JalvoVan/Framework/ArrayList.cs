/*
 * Java-style list used by the framework: the lower-case methods mirror java.util.ArrayList on top
 * of List<T>, whose indexer, IndexOf, Remove and Sort the code also calls.
 */
using System.Collections.Generic;

namespace JalvoVan.Framework
{
	public class ArrayList<T> : List<T>
	{
		public void	add(T value)				{ Add(value); }
		public void	add(int index, T value)		{ Insert(index, value); }
		public T	get(int index)				{ return this[index]; }
		public void	set(int index, T value)		{ this[index] = value; }
		public void	remove(int index)			{ RemoveAt(index); }
		public bool	remove(T value)				{ return Remove(value); }
		public int	size()						{ return Count; }
		public void	clear()						{ Clear(); }
	}
}
