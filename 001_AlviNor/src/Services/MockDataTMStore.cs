/*
 * Keeps ItemTM records in their own SQLite file, tmstore.db3, under local application data. It
 * serves them through the IDataStore<ItemTM> contract, with bool results for the write calls.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AlviNor.Models;

namespace AlviNor.Services
{
    public class MockDataTMStore : IDataStore<ItemTM>
    {
        readonly SQLiteAsyncConnection _database;

        /// <summary>
        /// Waits for table creation, so the store is ready before the constructor returns.
        /// </summary>
        public MockDataTMStore()
        {
            var _dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "tmstore.db3");
            _database = new SQLiteAsyncConnection(_dbPath);
            _database.CreateTableAsync<ItemTM>().Wait();
        }

        /// <summary>
        /// Rejects duplicates: it returns false without writing when a row with this Id already
        /// exists, so the insert-or-replace only ever inserts here.
        /// </summary>
        public async Task<bool> AddItemAsync(ItemTM item)
        {
            var oldItem = await GetItemAsync(item.Id);
            if (oldItem == null)
            {
                await _database.InsertOrReplaceAsync(item);
                return await Task.FromResult(true);
            }
            else
            {
                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Reports true whatever number of rows the update touched.
        /// </summary>
        public async Task<bool> UpdateItemAsync(ItemTM item)
        {
            await _database.UpdateAsync(item);
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Deletes by primary key and reports true even when no row matched.
        /// </summary>
        public async Task<bool> DeleteItemAsync(string id)
        {
            await _database.DeleteAsync<ItemTM>(id);
            return await Task.FromResult(true);
        }

        public async Task<ItemTM> GetItemAsync(string id)
        {
            return await _database.Table<ItemTM>().Where(i => i.Id == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// forceRefresh is not consulted; every call reads the whole table.
        /// </summary>
        public async Task<IEnumerable<ItemTM>> GetItemsAsync(bool forceRefresh = false)
        {
            return await _database.Table<ItemTM>().ToListAsync();
        }
    }
}
