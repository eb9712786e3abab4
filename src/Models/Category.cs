/*
 * Maps a row of the backend's category table to C# names through JsonProperty. A category belongs
 * to a menu by MI_MainMenu_ID. Categories form a tree: a category's children are those whose
 * Parent_Category_ID equals its MI_Category_ID.
 */
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MilaVan.Models
{
    public class Category : EntityData
    {
        [JsonProperty(PropertyName = "mi_Category_ID")]
        public int MI_Category_ID { get; set; }

        [JsonProperty(PropertyName = "mi_MainMenu_ID")]
        public int MI_MainMenu_ID { get; set; }

        /// <summary>0 for a top-level category.</summary>
        [JsonProperty(PropertyName = "parent_Category_ID")]
        public int Parent_Category_ID { get; set; }

        [JsonProperty(PropertyName = "categoryDesc")]
        public string CategoryDesc { get; set; }

        [JsonProperty(PropertyName = "category_Icon_URL")]
        public string Category_Icon_URL { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        // Set just before the category is listed; MenuCell binds them.
        [JsonIgnore]
        public ImageSource image { get; set; }

        /// <summary>
        /// Like image, this is kept out of the JSON, so it is never sent to the service or stored.
        /// </summary>
        [JsonIgnore]
        public ImageSource rightImage { get; set; }
    }
}
