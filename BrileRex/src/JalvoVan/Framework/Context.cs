/*
 * The host's context handed to an application window and on to the image manager.
 */
namespace JalvoVan.Framework
{
	public class Context
	{
	}
}
