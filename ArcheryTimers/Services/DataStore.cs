/*
 * Persists timers in a local SQLite database, one row per timer, each row holding the whole timer
 * as JSON under an auto-increment key. Each public method first awaits Init, which opens the
 * shared static connection once, creates the table and, on the app's first ever launch, saves the
 * timers built by TimersPagePopupViewModel. Adding a timer inserts a blank row to obtain its key,
 * copies the key into the timer's Id and rewrites the row with the serialized timer. Reads
 * deserialize the JSON back into timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using ArcheryTimers.Models;
using ArcheryTimers.ViewModels;
using SQLite;
using System.IO;
using Newtonsoft.Json;

namespace ArcheryTimers.Services
    {
        public class DataStore : IDataStore<MyTimer>
        {
            private static SQLiteAsyncConnection _db;

            async Task Init()
            {
                if (_db != null)
                    return;
                
                _db = new SQLiteAsyncConnection(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "archerytimers.db"),true);
                await _db.CreateTableAsync<MyTimerTable>();

                // This runs after _db is assigned, so the AddTimerAsync calls made while seeding
                // find the connection and return from Init at once.
                if (VersionTracking.IsFirstLaunchEver)
                {
                    await CreateFirstRunTimers();
                }
            }

            private async Task<bool> CreateFirstRunTimers()
            {
                TimersPagePopupViewModel tp = new TimersPagePopupViewModel();

                foreach (var timer in tp.MyTimers)
                {
                    await AddTimerAsync(timer);
                }

                return true;
            }

            public async Task<int> AddTimerAsync(MyTimer myTimer)
            {
                await Init();
                //We need a DB entry to get an Id, so we first insert an empty record, then update the record with the timer json and serialized re-saved
                MyTimerTable dbRecord = new MyTimerTable()
                {
                    MyTimerJson = "",
                };

                await _db.InsertAsync(dbRecord);
                // The Id is set before serializing so that the stored JSON carries the same key as
                // its row.
                myTimer.Id = dbRecord.Id;

                var json = JsonConvert.SerializeObject(myTimer);
                dbRecord.MyTimerJson = json;
                await _db.UpdateAsync(dbRecord);

                return dbRecord.Id;
            }

            public async Task<int> UpdateTimerAsync(MyTimer myTimer)
            {
                await Init();
                var json = JsonConvert.SerializeObject(myTimer);
                MyTimerTable dbRecord = new MyTimerTable()
                {
                    MyTimerJson = json,
                    Id = myTimer.Id
                };
              
                // The row is matched by myTimer.Id, so a timer that was never added, or whose Id
                // is 0, updates no row.
                await _db.UpdateAsync(dbRecord);

                return myTimer.Id;
            }

            public async Task<bool> DeleteTimerAsync(int id)
            {
                await Init();

                await _db.DeleteAsync<MyTimerTable>(id);

                return true;
            }

            public async Task<MyTimer> GetTimerAsync(int id)
            {
                await Init();

                MyTimerTable dbRecord;
                MyTimer timer;

                // GetAsync throws when no row has this key, rather than returning null.
                dbRecord = await _db.GetAsync<MyTimerTable>(id);

                // The returned Id is the one stored in the JSON when the timer was last added or
                // updated.
                timer = JsonConvert.DeserializeObject<MyTimer>(dbRecord.MyTimerJson);

                return timer;
            }
            
            public async Task<IEnumerable<MyTimer>> GetTimersAsync(bool forceRefresh = false)
            {
                await Init();

                List<MyTimerTable> dbRecords;
                try
                {
                    dbRecords = await _db.Table<MyTimerTable>().ToListAsync();
                }
                catch (Exception)
                {
                    // A failed read yields an empty list instead of an error.
                    dbRecords = new List<MyTimerTable>();
                }

                List<MyTimer> timers = new List<MyTimer>();


                foreach (MyTimerTable dbRecord in dbRecords)
                {
                    MyTimer timer = JsonConvert.DeserializeObject<MyTimer>(dbRecord.MyTimerJson);
                    timers.Add(timer);
                }

                return timers;
            }
        }
    }
