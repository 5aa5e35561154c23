/*
 * Declares a contract through which implementing classes hand callers an SQLite.SQLiteConnection.
 */
namespace Narcotics
{
    public interface ISQLite
    {
        SQLite.SQLiteConnection GetConnection();
    }
}
