/*
 * Wraps one SQLite connection holding the ItemSW table, with task-returning calls that pass the
 * library's results straight through.
 */
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;
using AlviNor.Models;

namespace AlviNor.Services
{
    public class Database
    {
        readonly SQLiteAsyncConnection _database;
        /// <summary>
        /// Blocks until the table exists, so every later call can rely on it.
        /// </summary>
        public Database(string dbPath)
        {
            _database = new SQLiteAsyncConnection(dbPath);
            _database.CreateTableAsync<ItemSW>().Wait();
        }
        /// <summary>
        /// Insert-or-replace: a row with the same Id is overwritten, not rejected.
        /// </summary>
        public Task<int> AddItemAsync(ItemSW item)
        {
            return _database.InsertOrReplaceAsync(item);
        }
        public Task<int> UpdateItemAsync(ItemSW item)
        {
            return _database.UpdateAsync(item);
        }
        public Task<int> DeleteItemAsync(ItemSW item)
        {
            return _database.DeleteAsync(item);
        }
        /// <summary>
        /// Completes with null when no row has this Id.
        /// </summary>
        public Task<ItemSW> GetItemAsync(string id)
        {
            return _database.Table<ItemSW>().Where(i => i.Id == id).FirstOrDefaultAsync();
        }

        public Task<List<ItemSW>> GetItemsAsync()
        {
            return _database.Table<ItemSW>().ToListAsync();
        }
    }
}
