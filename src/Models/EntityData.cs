/*
 * Base entity carrying a private Id serialized under the JSON name "id".
 */
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;

namespace MilaVan.Models
{
	public class EntityData
	{
		public EntityData()
		{
		}

		[JsonProperty(PropertyName = "id")]
        private string Id { get; set; }
	}
}
