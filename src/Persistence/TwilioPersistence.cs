/*
 * Thin wrapper that forwards a phone number and message to the concrete TwilioProvider's
 * SendTextMessage, adding no checks of its own.
 */
using CysaRio.MyPolicy.Logic.Providers;

namespace CysaRio.MyPolicy.Logic.Persistence
{
    public class TwilioPersistence
    {
        private TwilioProvider provider;
        public TwilioPersistence(TwilioProvider provider)
        {
            this.provider = provider;
        }

        public void SendTxtMessage(string phoneNumber, string message)
        {
            provider.SendTextMessage(phoneNumber, message);
        }
    }
}
