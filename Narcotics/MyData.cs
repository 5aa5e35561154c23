/*
 * One SQLite row holding a language choice, keyed by an auto-incremented integer.
 */
using SQLite;

namespace Narcotics
{
	public class MyData
	{
		[PrimaryKey, AutoIncrement]
		public int IDs { get; set; }
		public string LanguageSelected { get; set; }
	}
}
