/*
 * Holds three JSON response strings from the payment device in public static fields. They are not
 * readonly, so any code can assign them again.
 */
namespace WelsaTro.Types
{
    public static class Test
    {
        public static string MonexApprovalResponse = "{\r\n\"code\": \"1000\",\r\n\"data\": {\r\n\"isSuccessful\": true,\r\n\"status\": \"APPROVAL\",\r\n\"statusCode\": \"000\",\r\n\"transac\uDBC0\uDD9FonType\": \"auth\",\r\n\"approvedAmount\": \"100\",\r\n\"authCode\": \"957551\",\r\n\"transac\uDBC0\uDD9FonId\": \"68cc74d1ae11f8ce6f66f673\",\r\n\"paymentId\": \"68cc74ced59d5771f55c012f\",\r\n\"cardType\": \"VISA\",\r\n\"entryMode\": \"Contactless\",\r\n\"expiryDate\": \"203112\",\r\n\"receiptData\": \"VISA CREDIT\\nVISA\\n************0043\\nAID:\r\nA0000000031010\\nContactless Read\\nAPPROVED(APPROUVÉE)\r\n957551\\nPIN NOT VERIFIED(NON VÉRIFIÉE PAR NIP)\\nMode:\r\nIssuer\\n\\n\\n\"\r\n},\r\n\"descrip\uDBC0\uDD9Fon\": \"Transac\uDBC0\uDD9Fon result\"}";
        public static string MonexDeclineResponse = @"";
        /// <summary>
        /// A result with isSuccessful false and a status message, in the same code, data and
        /// description envelope as the approval string.
        /// </summary>
        public static string MonexCantReadCardResponse = @"{""code"":""1000"",""data"":{""isSuccessful"":false,""status"":""Can\u0027t read card. Try again"",""transactionType"":""auth"",""entryMode"":""Contact""},""description"":""Transaction result""}";
    }
}
