using System.Security;

namespace JalvoVan.Framework
{
	/// <summary>
	/// 데이터 컨슈머
	/// </summary>
	public interface IDataConsumer
	{
		void DataChanged( int flag, int index );
	}
}
