/*
 * Reads car wash records through the public Generic helper, with no token. The list call prints a
 * console message and returns an empty array on failure, while the single lookup returns a default
 * CarWash.
 */
using WelsaTro.Types;
using Newtonsoft.Json;
using System;

namespace WelsaTro.Api
{
    public static class CarWashesAPI
    {
        public static CarWash[] GetCarWashes(string cloud_ep)
        {
            NetResponse response = Generic.PublicGet( cloud_ep + "/car-wash/");
            if (response.success)
            {
                CarWash[] CarWashes = JsonConvert.DeserializeObject<CarWash[]>(response.content);
                return CarWashes;
            }
            else
            {
                Console.WriteLine("retrieve failure");
                return new CarWash[] { };
            }
        }

        public static CarWash GetOne(string cloud_ep, int id)
        {
            // The id is appended straight onto the path, with no trailing slash.
            NetResponse response = Generic.PublicGet( cloud_ep + "/car-wash/" + id.ToString());
            if (response.success)
            {
                CarWash CarWash = JsonConvert.DeserializeObject<CarWash>(response.content);
                return CarWash;
            }
            else
            {
                return new CarWash();
            }
        }
    }
}
