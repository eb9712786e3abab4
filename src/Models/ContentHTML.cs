/*
 * Content record exchanged as JSON, with each property mapped to a camel-case JSON name. Sort
 * order and the active flag are nullable, so absent values stay null rather than becoming zero or
 * false.
 */
using Newtonsoft.Json;

namespace MilaVan.Models
{
	public class ContentHTML : EntityData
	{
		public ContentHTML()
		{
		}

		[JsonProperty(PropertyName = "mi_Content_ID")]
        public int MI_Content_ID { get; set; }

		[JsonProperty(PropertyName = "mi_Category_ID")]
        public int MI_Category_ID { get; set; }

		[JsonProperty(PropertyName = "contentDesc")]
        public string ContentDesc { get; set; }

		[JsonProperty(PropertyName = "contentHTML")]
        public string Content_HTML { get; set; }

		[JsonProperty(PropertyName = "free_Or_InApp")]
        public string Free_Or_InApp { get; set; }

		[JsonProperty(PropertyName = "sort_ID")]
        public int? Sort_ID { get; set; }

		[JsonProperty(PropertyName = "isActive")]
        public bool? IsActive { get; set; }

		[JsonProperty(PropertyName = "id")]
        public string id { get; set; }
	}
}
