/*
 * Maps a main-menu row from the backend: its id, label, icon address and the Free_Or_InApp mark.
 * Categories point back to a menu through MI_MainMenu_ID.
 */
using Newtonsoft.Json;

namespace MilaVan.Models
{
    public class MainMenu : EntityData
    {
        [JsonProperty(PropertyName = "mi_MainMenu_ID")]
        public int MI_MainMenu_ID { get; set; }

        [JsonProperty(PropertyName = "menuDesc")]
        public string MenuDesc { get; set; }

        [JsonProperty(PropertyName = "menuIconURL")]
        public string MenuIconURL { get; set; }

        /// <summary>"SYNC" and "ABOUT" mark the two menus that are not content.</summary>
        [JsonProperty(PropertyName = "free_Or_InApp")]
        public string Free_Or_InApp { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }
    }
}
