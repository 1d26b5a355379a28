namespace JalvoVan.Framework
{
	/// <summary>
	/// 데이터 필터 인터페이스
	/// </summary>
	/// <typeparam name="TYPE"></typeparam>
	public interface IDataFilter<TYPE>
	{
		bool FilterData( object value, TYPE item );
	}

    /// <summary>
    /// JSON 인터페이스
    /// IJSONEncoder:JSON 쓰기
    /// IJSONReader:JSON 읽기
    /// </summary>
	public interface IJSONEncoder
	{
		void WriteJSON( System.IO.StringWriter writer );
	}

	public interface IJSONReader
	{
		void LoadJSON( object json );
	}
}
