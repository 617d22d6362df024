using SQLite;
using Xamarin.Forms;
using Newtonsoft.Json;
using ArcheryTimers.Models;

namespace ArcheryTimers.Models
{
    public class MyTimerTable
    {

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// Empty only between the insert and the update in AddTimerAsync.
        /// </summary>
        public string MyTimerJson { get; set; } //THIS IS THE FULL TIMER SERIALIZED AS JSON

    }
}
