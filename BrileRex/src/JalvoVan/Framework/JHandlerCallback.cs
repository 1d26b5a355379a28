/*
 * Callback interface through which a handler receives each JMessage.
 */
using System.Timers;
using Common;

namespace JalvoVan.Framework
{	
	public interface JHandlerCallback
	{
		void handleMessage( JMessage msg );
	}
}
