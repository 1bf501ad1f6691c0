/*
 * Registers an extension with a SIP server over UDP port 5060 and answers each incoming call by
 * playing a file through a new media session. Registration and the user agent share one transport,
 * and all three are created anew on each call to Contestar.
 */
using System;
using System.Linq;
using System.Net;
using Microsoft.Maui.Controls;
using SIPSorcery.Media;
using SIPSorcery.SIP;
using SIPSorcery.SIP.App;
using SIPSorceryMedia.Abstractions;

namespace DraveTra.Servicios
{
    class ContestadorClase
    {
        public void Contestar()
        {
            var transport = new SIPTransport();
            transport.AddSIPChannel(new SIPUDPChannel(new IPEndPoint(IPAddress.Any, 5060)));

            SIPRegistrationUserAgent reg = new SIPRegistrationUserAgent(
                transport,
                "132",
                "<SIP_PASSWORD>",
                "sip.example:36985",
                3600,
                60,
                300,
                3,
                true
            );
            reg.Start();

            SIPUserAgent userAgent = new SIPUserAgent(transport, null);
            userAgent.OnIncomingCall += async (ua, req) =>
            {
                var audioSource = new AudioSource("C:\\Users\\operador\\Documents\\Audacity\\SPAFND1_0051.wav");
                var mediaSession = new VoIPMediaSession(new MediaEndPoints { AudioSource = audioSource });

                var uas = ua.AcceptCall(req);
                await userAgent.Answer(uas, mediaSession);
                // Starting the source only after Answer completes means its timer begins raising
                // samples once the call is answered rather than before.
                await audioSource.StartAudio(); // <- Después de responder
            };
        }
    }
}
