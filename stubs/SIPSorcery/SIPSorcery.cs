// Stand-in for the SIPSorcery package (not served here): the SIP transport, user agents and media
// session that DraveTra's ContestadorClase uses. No SIP protocol: nothing registers, no call comes in.
using System.Net;
using SIPSorceryMedia.Abstractions;

namespace SIPSorcery.SIP
{
    /// <summary>
    /// Imitates the SIPSorcery SIP and media classes with empty bodies: nothing is sent or
    /// received, OnIncomingCall is never raised, and Answer always gives false, whereas the library
    /// answers the call.
    /// </summary>
    public class SIPEndPoint
    {
    }

    public class SIPRequest
    {
    }

    public class SIPChannel
    {
    }

    public class SIPUDPChannel : SIPChannel
    {
        public SIPUDPChannel(IPEndPoint endPoint)
        {
        }
    }

    public class SIPTransport
    {
        public void AddSIPChannel(SIPChannel sipChannel)
        {
        }
    }
}

namespace SIPSorcery.SIP.App
{
    using SIPSorcery.Media;
    using SIPSorcery.SIP;

    public class SIPRegistrationUserAgent
    {
        public SIPRegistrationUserAgent(SIPTransport sipTransport, string username, string password, string server,
            int expiry, int maxRegistrationAttemptTimeout, int registerFailureRetryInterval, int maxRegisterAttempts, bool exitOnUnequivocalFailure)
        {
        }

        public void Start()
        {
        }
    }

    public class SIPServerUserAgent
    {
    }

    public class SIPUserAgent
    {
        public event Action<SIPUserAgent, SIPRequest> OnIncomingCall;

        public SIPUserAgent(SIPTransport transport, SIPEndPoint outboundProxy)
        {
        }

        public SIPServerUserAgent AcceptCall(SIPRequest inviteRequest) => new SIPServerUserAgent();

        public Task<bool> Answer(SIPServerUserAgent uas, VoIPMediaSession mediaSession) => Task.FromResult(false);
    }
}

namespace SIPSorcery.Media
{
    public class MediaEndPoints
    {
        public IAudioSource AudioSource { get; set; }
    }

    public class VoIPMediaSession
    {
        public VoIPMediaSession(MediaEndPoints mediaEndPoint)
        {
        }
    }
}
