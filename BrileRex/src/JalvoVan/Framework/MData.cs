/*
 * One row of a repeat: Item names the row template, Bind fills the row's controls.
 */
namespace JalvoVan.Framework
{
	public abstract class MData
	{
		/// <summary>
		/// clean asks for the values to be set again, selected tells the row's selection state.
		/// A result of 0 or more becomes the row's height; -1 keeps the height the row has.
		/// </summary>
		public abstract int		Bind(XFormsRepeat.Item item, int index, bool clean, bool selected);

		public abstract string	Item();
	}
}
