/*
 * Creates and updates line items through the terminal endpoints, serializing each item to JSON and
 * passing the day_pass as the only credential. Both calls return the server's copy of the item, or
 * an empty LineItem when the request fails.
 */
using Newtonsoft.Json;
using WelsaTro.Types;

namespace WelsaTro.Api
{
    public class LineItemAPI
    {

        /// <summary>
        /// Posts the new item and returns it with whatever id the server assigned.
        /// </summary>
        public static WelsaTro.Types.LineItem PublicCreate(string cloud_ep, WelsaTro.Types.LineItem NewLineItem, string day_pass)
        {
            string jsonContent = JsonConvert.SerializeObject(NewLineItem);
            NetResponse response = Generic.PublicCreate(cloud_ep + "/terminal-line-item/?day_pass=" + day_pass, jsonContent);
            if (!response.success) return new WelsaTro.Types.LineItem();
            WelsaTro.Types.LineItem Created = JsonConvert.DeserializeObject<WelsaTro.Types.LineItem>(response.content);
            return Created;
        }

        /// <summary>
        /// PATCHes the item addressed by its own id. A failed call returns an empty LineItem, not
        /// the input.
        /// </summary>
        public static WelsaTro.Types.LineItem PublicUpdate(string cloud_ep, WelsaTro.Types.LineItem LineItem, string day_pass)
        {
            string jsonContent = JsonConvert.SerializeObject(LineItem);
            NetResponse response = Generic.PublicUpdate(cloud_ep + "/terminal-line-item/" + LineItem.id + "/?day_pass=" + day_pass, jsonContent);
            if (!response.success) return new WelsaTro.Types.LineItem();
            WelsaTro.Types.LineItem Updated = JsonConvert.DeserializeObject<WelsaTro.Types.LineItem>(response.content);
            return Updated;
        }


    }
}
