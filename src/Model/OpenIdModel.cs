/*
 * One entry of the list that OpenIdHelper stores, pairing a phone with its OpenId.
 */
namespace TELNERIO.MQTT.Model
{
    public class OpenIdModel
    {
        public string Phone;
        public string OpenId;
    }
}
