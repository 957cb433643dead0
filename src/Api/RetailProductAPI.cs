/*
 * Manages retail products on the server: the reads are unauthenticated, while the writes need an
 * auth token. Create differs from the other calls by sending a multipart form with text fields and
 * an image file read from disk, whereas Update sends plain JSON. Replies are read with Newtonsoft,
 * and failures return an empty product, an empty array or 0.
 */
using WelsaTro.Types;
using Newtonsoft.Json;
using System.IO;
using System.Net.Http;

namespace WelsaTro.Api
{
    public class RetailProductAPI
    {

        public static RetailProduct GetOne(string cloud_ep, int id)
        {
            NetResponse response = Generic.PublicGet(cloud_ep + "/retail-product/" + id);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<RetailProduct>(response.content);
                return obj;
            }
            else
            {
                return new RetailProduct() { };
            }
        }

        public static RetailProduct[] Get(string cloud_ep)
        {
            NetResponse response = Generic.PublicGet(cloud_ep + "/retail-product");
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<RetailProduct[]>(response.content);
                return obj;
            }
            else
            {
                return new RetailProduct[] { };
            }
        }

        public static RetailProduct Create(string cloud_ep, RetailProduct NewRetailProduct, string AuthToken, string FilePath)
        {
            // The form content is disposed when this block ends, after CreateForm has returned, so
            // it can't be used past the request.
            using (var content = new MultipartFormDataContent())
            {
                // Add form fields
                content.Add(new StringContent(NewRetailProduct.code.ToString()), "code");
                // Each field is sent as the text produced by its ToString, not as JSON.
                content.Add(new StringContent(NewRetailProduct.cost.ToString()), "cost");
                content.Add(new StringContent(NewRetailProduct.description.ToString()), "description");
                content.Add(new StringContent(NewRetailProduct.archived.ToString()), "archived");

                // Add image file
                byte[] imageBytes = File.ReadAllBytes(FilePath);
                string fileName = Path.GetFileName(FilePath);

                // The file name taken from FilePath is sent as the upload's name under the "image"
                // field.
                content.Add(new ByteArrayContent(imageBytes), "image", fileName);

                NetResponse response = Generic.CreateForm(cloud_ep + "/retail-product/", content, AuthToken);
                if (response.success)
                {
                    var obj = JsonConvert.DeserializeObject<RetailProduct>(response.content);
                    return obj;
                }

                return new RetailProduct();
            }
        }

        public static RetailProduct Update(string cloud_ep, RetailProduct UpdateRetailProduct, string AuthToken)
        {
            // Update sends the product as JSON, not as a form, and takes no file parameter.
            string payload = JsonConvert.SerializeObject(UpdateRetailProduct);
            NetResponse response = Generic.Update(cloud_ep + "/retail-product/" + UpdateRetailProduct.id.ToString() + "/?", payload, AuthToken);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<RetailProduct>(response.content);
                return obj;
            }
            else
            {
                return new RetailProduct() { };
            }
        }
        public static int Delete(string cloud_ep, int id, string AuthToken)
        {
            NetResponse response = Generic.Delete(cloud_ep + "/retail-product/" + id, AuthToken);
            if (response.success)
            {
                // Only the id of the deleted product is kept from the reply; 0 means the request
                // failed.
                var obj = JsonConvert.DeserializeObject<RetailProduct>(response.content);
                return obj.id;
            }
            else
            {
                return 0;
            }
        }
    }
}
