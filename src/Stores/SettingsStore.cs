/*
 * Holds app state, the cloud endpoint, the token, the car wash and terminal records, and the
 * payment-device connection settings, all in public members.
 */
using WelsaTro.Types;
using System.ComponentModel;

namespace WelsaTro.Stores
{
    public class SettingsStore
    {
        public bool Init;
        public bool Online;
        public bool PaymentConnection;
        public string CloudEndpoint;
        public bool LoginOpen;
        public string MonexSerialPortName;
        public string[] ErrorLog;
        public string token;
        public CarWash CarWash;
        public Terminal Terminal;




        //Nayax Properties
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool ConnectionTypeIsTCP;
        /// <summary>
        /// With Newtonsoft.Json's Populate handling, a key missing from the JSON is filled from
        /// DefaultValue when the settings are read, so these settings get false, an empty string or
        /// port 0 rather than null. ConnectionTypeIsTCP and ConnectionTypeIsUSB are separate flags.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool ConnectionTypeIsUSB;
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate)]
        [DefaultValue("")]
        public string IpAddress { get; set; } = "";
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate)]
        [DefaultValue(0)]
        public int PortNumber { get; set; } = 0;
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate)]
        [DefaultValue("")]
        public string ComPort { get; set; } = "";

        //End


        public SettingsStore()
        {
            // Strings start empty and ErrorLog starts as an empty array, so readers need no null
            // checks for them; CarWash and Terminal stay at their default values.
            Init = false;
            Online = false;
            PaymentConnection = false;
            CloudEndpoint = "";
            LoginOpen = false;
            MonexSerialPortName = "";
            ErrorLog = new string[0];
            token = "";
        }
    }
}
