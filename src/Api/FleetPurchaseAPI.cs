/*
 * Creates and reads fleet purchases on the cloud service, either with a user token or with a
 * terminal day_pass. JSON calls go through Generic.Get, PublicGet, Create and PublicCreate.
 * PublicCreateForm instead builds a multipart form that carries the purchase, organisation and
 * driver ids plus a PNG signature taken from a caller-supplied stream. Every method returns an
 * empty FleetPurchase when the request fails.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using WelsaTro.Types;
using System.IO;
using System;

namespace WelsaTro.Api
{
    public static class FleetPurchaseAPI
    {

        /// <summary>
        /// query_params is appended after "?/" following the id and is sent with the token header.
        /// </summary>
        public static WelsaTro.Types.FleetPurchase GetOne(string cloud_ep, int id, string token, string query_params)
        {
            NetResponse response = Generic.Get(cloud_ep + "/fleet-purchase/" + id + "/?" + query_params, token);
            if (!response.success) return new WelsaTro.Types.FleetPurchase();
            WelsaTro.Types.FleetPurchase Instance = JsonConvert.DeserializeObject<WelsaTro.Types.FleetPurchase>(response.content);
            return Instance;
        }
        /// <summary>
        /// Reads one purchase using only the day_pass query parameter, with no Authorization
        /// header.
        /// </summary>
        public static WelsaTro.Types.FleetPurchase PublicGetOne(string cloud_ep, int id, string day_pass)
        {
            NetResponse response = Generic.PublicGet(cloud_ep + "/fleet-purchase/" + id + "/?day_pass=" + day_pass);
            if (!response.success) return new WelsaTro.Types.FleetPurchase();
            WelsaTro.Types.FleetPurchase Instance = JsonConvert.DeserializeObject<WelsaTro.Types.FleetPurchase>(response.content);
            return Instance;
        }

        /// <summary>
        /// Posts the serialized purchase with the token header and returns the server's record.
        /// </summary>
        public static WelsaTro.Types.FleetPurchase Create(string cloud_ep, WelsaTro.Types.FleetPurchase NewFleetPurchase, string AuthToken)
        {
            string jsonContent = JsonConvert.SerializeObject(NewFleetPurchase);
            NetResponse response = Generic.Create(cloud_ep + "/fleet-purchase/", jsonContent, AuthToken);
            if (!response.success) return new WelsaTro.Types.FleetPurchase();
            WelsaTro.Types.FleetPurchase Created = JsonConvert.DeserializeObject<WelsaTro.Types.FleetPurchase>(response.content);
            return Created;
        }

        /// <summary>
        /// Same body as Create, but authorized by the day_pass in the query string.
        /// </summary>
        public static WelsaTro.Types.FleetPurchase PublicCreate(string cloud_ep, WelsaTro.Types.FleetPurchase NewFleetPurchase, string day_pass)
        {
            string jsonContent = JsonConvert.SerializeObject(NewFleetPurchase);
            NetResponse response = Generic.PublicCreate(cloud_ep + "/fleet-purchase/?day_pass=" + day_pass, jsonContent);
            if (!response.success) return new WelsaTro.Types.FleetPurchase();
            WelsaTro.Types.FleetPurchase Created = JsonConvert.DeserializeObject<WelsaTro.Types.FleetPurchase>(response.content);
            return Created;
        }
        public static WelsaTro.Types.FleetPurchase PublicCreateForm(string cloud_ep, WelsaTro.Types.FleetPurchase NewFleetPurchase, string day_pass, MemoryStream SigStream)
        {
            // Disposing the form at the end of this block also disposes the parts added to it.
            using (var form = new MultipartFormDataContent())
            {
                // Each id travels as a plain text form field named to match the property it came
                // from.
                form.Add(new StringContent(NewFleetPurchase.purchase.ToString()), "purchase");
                form.Add(new StringContent(NewFleetPurchase.fleet_org.ToString()), "fleet_org");
                form.Add(new StringContent(NewFleetPurchase.driver.ToString()), "driver");

                var Sig_Stream = new StreamContent(SigStream);
                Sig_Stream.Headers.ContentType = new MediaTypeHeaderValue("image/png");

                // A new Guid in the filename gives every upload a distinct signature file name.
                string filename = "signature-" + Guid.NewGuid() + ".png";
                // Rewinds the stream so the whole PNG is uploaded even if the caller left its
                // position at the end after writing it.
                SigStream.Seek(0, SeekOrigin.Begin);
                var Im_stream = new StreamContent(SigStream);
                Im_stream.Headers.ContentType = new MediaTypeHeaderValue("image/png");

                form.Add(Im_stream, "signature", filename);

                // Posts through the unauthenticated multipart helper, so the day_pass is the only
                // credential.
                NetResponse response = Generic.PublicCreateForm(cloud_ep + "/terminal-fleet-purchase/?day_pass=" + day_pass, form);

                Console.WriteLine(response.content);
                Console.WriteLine(response.success);

                // On success the body is deserialized into the created purchase. Otherwise the
                // failure text, such as a reason phrase or exception text, is printed and an empty
                // purchase is returned.
                if (response.success == true)
                { 
                    return JsonConvert.DeserializeObject<WelsaTro.Types.FleetPurchase>(response.content);
                }
                else
                {
                    Console.WriteLine(response.content);
                    return new WelsaTro.Types.FleetPurchase();
                }

            }

        }
    }
}
