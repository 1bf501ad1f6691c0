// Stand-in for the SIPSorceryMedia.Abstractions package (not served here): the audio interfaces,
// formats and delegates that DraveTra's AudioSink, AudioSource and ContestadorClase use. No media work.
namespace SIPSorceryMedia.Abstractions;

/// <summary>
/// Imitates the SIPSorceryMedia.Abstractions audio types: the two enums hold only PCMU and 8 kHz,
/// and AudioFormat carries only KnownFormat, while the library's types have many more formats,
/// rates and fields.
/// </summary>
public enum SDPWellKnownMediaFormatsEnum { PCMU = 0 }

public enum AudioSamplingRatesEnum { Rate8KHz = 8000 }

public delegate void EncodedSampleDelegate(uint durationRtpUnits, byte[] sample);
public delegate void RawAudioSampleDelegate(AudioSamplingRatesEnum samplingRate, uint durationMilliseconds, short[] sample);
public delegate void SourceErrorDelegate(string errorMessage);

public struct AudioFormat
{
    public SDPWellKnownMediaFormatsEnum KnownFormat;

    public AudioFormat(SDPWellKnownMediaFormatsEnum knownFormat)
    {
        KnownFormat = knownFormat;
    }
}

public class EncodedAudioFrame
{
}

public interface IAudioSink
{
    event SourceErrorDelegate OnAudioSinkError;
    List<AudioFormat> GetAudioSinkFormats();
    void SetAudioSinkFormat(AudioFormat audioFormat);
    void GotAudioRtp(System.Net.IPEndPoint remoteEndPoint, uint ssrc, uint seqnum, uint timestamp, int payloadID, bool marker, byte[] payload);
    void GotEncodedMediaFrame(EncodedAudioFrame encodedMediaFrame);
    void RestrictFormats(Func<AudioFormat, bool> filter);
    Task PauseAudioSink();
    Task ResumeAudioSink();
    Task StartAudioSink();
    Task CloseAudioSink();
}

public interface IAudioSource
{
    event EncodedSampleDelegate OnAudioSourceEncodedSample;
    event Action<EncodedAudioFrame> OnAudioSourceEncodedFrameReady;
    event RawAudioSampleDelegate OnAudioSourceRawSample;
    event SourceErrorDelegate OnAudioSourceError;
    Task PauseAudio();
    Task ResumeAudio();
    Task StartAudio();
    Task CloseAudio();
    List<AudioFormat> GetAudioSourceFormats();
    void SetAudioSourceFormat(AudioFormat audioFormat);
    void RestrictFormats(Func<AudioFormat, bool> filter);
    void ExternalAudioSourceRawSample(AudioSamplingRatesEnum samplingRate, uint durationMilliseconds, short[] sample);
    bool HasEncodedAudioSubscribers();
    bool IsAudioSourcePaused();
}
