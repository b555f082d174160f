/*
 * Round-trips a switch through a Database file in a fresh temp folder. A second AddItemAsync with
 * the same ID returns 1 and still leaves a single row holding the newer description, so add is
 * expected to replace an existing ID. UpdateItemAsync on an ID that was never stored returns 0.
 */
using System.IO;
using AlviNor.Models;
using AlviNor.Services;
using Xunit;

namespace AlviNor.Tests
{
    /// <summary>
    /// Uses its own database file, so it needs neither the shared app nor the "App" collection.
    /// </summary>
    public class DatabaseTests
    {
        [Fact]
        public void SwitchRoundTripsThroughAddUpdateGetAndDelete()
        {
            var database = new Database(Path.Combine(Directory.CreateTempSubdirectory("alvinor").FullName, "sw.db3"));
            var item = new ItemSW { Id = "AB12", Description = "Cucina", SwType = "4" };
            // Add, update and delete each return the number of rows they changed, which is 1 here.
            Assert.Equal(1, database.AddItemAsync(item).Result);
            item.Description = "Sala";
            Assert.Equal(1, database.AddItemAsync(item).Result);
            item.statusTimer = 5000;
            Assert.Equal(1, database.UpdateItemAsync(item).Result);
            Assert.Equal(0, database.UpdateItemAsync(new ItemSW { Id = "XX00" }).Result);
            var stored = database.GetItemAsync("AB12").Result;
            Assert.Equal("Sala", stored.Description);
            Assert.Equal(5000, stored.statusTimer);
            Assert.Single(database.GetItemsAsync().Result);
            Assert.Equal(1, database.DeleteItemAsync(item).Result);
            Assert.Null(database.GetItemAsync("AB12").Result);
        }
    }
}
