/*
 * Wraps the barcode-index endpoints. Each method builds a URL from cloud_ep, calls a Generic
 * helper, and on success deserializes the JSON content. On failure it returns an empty object, an
 * empty array or zero instead of throwing. The authenticated calls pass AuthToken, while the
 * Public variants send no token, and PublicGetOne adds the day pass to the query.
 */
using WelsaTro.Types;
using Newtonsoft.Json;
using System;

namespace WelsaTro.Api
{
    public static class BarcodeIndexAPI
    {
        public static BarcodeIndex GetOne(string cloud_ep, String barcode, string AuthToken)
        {
            // The barcode goes in the query string after a fixed "0" path segment, not in the path
            // itself.
            var url = cloud_ep + "/barcode-index/" + "0" + "/?barcode=" + barcode;
            NetResponse response = Generic.Get(url, AuthToken);

            // On failure the result keeps the looked-up code and carries the response body as
            // barcode_error along with the response code, so the caller can show why the lookup
            // failed.
            if (response.success)
                return JsonConvert.DeserializeObject<BarcodeIndex>(response.content);
            else
                return new BarcodeIndex
                {
                    code = barcode,
                    barcode_error = response.content,
                    response_code = response.response_code
                };

        }

        /// <summary>
        /// Unlike GetOne, a failure here returns only the code, with no error text or response
        /// code.
        /// </summary>
        public static BarcodeIndex PublicGetOne(string cloud_ep, String barcode, String day_pass)
        {
            NetResponse response = Generic.PublicGet(cloud_ep + "/terminal-barcode-index/" + "0" + "/?barcode=" + barcode + "&day_pass=" + day_pass);

            if (response.success)
                return JsonConvert.DeserializeObject<BarcodeIndex>(response.content);
            else
                return new BarcodeIndex { code = barcode };

        }

        public static BarcodeIndex[] Get(string cloud_ep)
        {
            // Uses the public helper with neither token nor day pass.
            NetResponse response = Generic.PublicGet(cloud_ep + "/barcode-index");

            if (response.success)
                return JsonConvert.DeserializeObject<BarcodeIndex[]>(response.content);
            else
                return new BarcodeIndex[] { };

        }

       public static BarcodeIndex Create(string cloud_ep, BarcodeIndex NewBarcodeIndex, string AuthToken)
        {

            var JsonBarcodeIndex = JsonConvert.SerializeObject(NewBarcodeIndex);


            // The returned object is the one deserialized from the response, not the argument that
            // was sent.
            NetResponse response = Generic.Create(cloud_ep + "/barcode-index/", JsonBarcodeIndex, AuthToken);
            if (response.success)
            {

                BarcodeIndex BarcodeIndex = JsonConvert.DeserializeObject<BarcodeIndex>(response.content);
                return BarcodeIndex;


            }
            else

                return new BarcodeIndex();

        }

        public static BarcodeIndex Update(string cloud_ep, BarcodeIndex UpdateBarcodeIndex, string AuthToken)
        {


            var JsonBarcodeIndex = JsonConvert.SerializeObject(UpdateBarcodeIndex);


            // The record is chosen by UpdateBarcodeIndex.id, so the id must be set before calling.
            NetResponse response = Generic.Update(cloud_ep + "/barcode-index/" + UpdateBarcodeIndex.id + "/?", JsonBarcodeIndex, AuthToken);
            if (response.success)
            {

                BarcodeIndex BarcodeIndex = JsonConvert.DeserializeObject<BarcodeIndex>(response.content);
                return BarcodeIndex;


            }
            else

                return new BarcodeIndex();

        }

        public static int Delete(string cloud_ep, int id, string AuthToken)
        {

            // Returns the id of the record echoed in the response body, or 0 when the call fails.
            NetResponse response = Generic.Delete(cloud_ep + "/barcode-index/" + id.ToString(), AuthToken);
            if (response.success)
            {

                BarcodeIndex BarcodeIndex = JsonConvert.DeserializeObject<BarcodeIndex>(response.content);
                return BarcodeIndex.id;

            }
            else

                return 0;

        }
    }
}
