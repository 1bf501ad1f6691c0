/*
 * Streams a file's bytes as 8 kHz raw audio: the whole file is read into memory, its first 44
 * bytes are skipped, and on each 20 ms timer tick the next 320-byte chunk, converted to 16-bit
 * samples, goes to subscribers of the raw-sample event. StartAudio creates the timer and
 * CloseAudio stops and disposes it, while the read position stays where it was. PCMU is the only
 * format offered; pause, resume and format members have no effect.
 */
using NAudio.Wave;
using SIPSorceryMedia.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace DraveTra.Servicios
{
    public class AudioSource : IAudioSource
    {
        public event EncodedSampleDelegate OnAudioSourceEncodedSample;
        public event Action<EncodedAudioFrame> OnAudioSourceEncodedFrameReady;
        public event RawAudioSampleDelegate OnAudioSourceRawSample;
        public event SourceErrorDelegate OnAudioSourceError;

        private byte[] audioData;
        /// <summary>
        /// Byte offset of the next chunk in audioData; the constructor sets it to 44 and only
        /// StreamChunk advances it.
        /// </summary>
        private int playbackIndex = 0;
        private System.Timers.Timer timer;

        public AudioSource(string wavFilePath)
        {
            audioData = System.IO.File.ReadAllBytes(wavFilePath);
            playbackIndex = 44; // Saltar cabecera WAV
        }

        public Task StartAudio()
        {
            timer = new System.Timers.Timer(20); // 20 ms
            timer.Elapsed += (s, e) => StreamChunk();
            timer.Start();
            return Task.CompletedTask;
        }

        private void StreamChunk()
        {
            // 8000 samples per second times 0.02 s is 160 samples, at 2 bytes each 320 bytes. Once
            // the data runs out, toCopy is 0 and each tick raises an empty sample array.
            int chunkSize = 320; // 20 ms de PCM de 16 bits a 8 kHz
            int remaining = audioData.Length - playbackIndex;
            int toCopy = Math.Min(chunkSize, remaining);

            byte[] buffer = new byte[toCopy];
            Array.Copy(audioData, playbackIndex, buffer, 0, toCopy);
            playbackIndex += toCopy;

            OnAudioSourceRawSample?.Invoke(AudioSamplingRatesEnum.Rate8KHz, 20, BytesToShorts(buffer));
        }

        private short[] BytesToShorts(byte[] buffer)
        {
            // Each pair of bytes becomes one short in machine byte order; an odd trailing byte is
            // dropped, so 5 bytes give 2 samples.
            short[] shorts = new short[buffer.Length / 2];
            for (int i = 0; i < shorts.Length; i++)
            {
                shorts[i] = BitConverter.ToInt16(buffer, i * 2);
            }
            return shorts;
        }

        public List<AudioFormat> GetAudioSourceFormats() => new List<AudioFormat>
{
    new AudioFormat(SDPWellKnownMediaFormatsEnum.PCMU)
};

        public Task CloseAudio()
        {
            timer?.Stop();
            timer?.Dispose();
            timer = null;
            return Task.CompletedTask;
        }

        public Task PauseAudio() => Task.CompletedTask;
        public Task ResumeAudio() => Task.CompletedTask;
        public bool HasEncodedAudioSubscribers() => false;
        public bool IsAudioSourcePaused() => false;


        // Requeridos por la interfaz
        public void RestrictFormats(Func<AudioFormat, bool> filter) { }
        public void SetAudioSourceFormat(AudioFormat audioFormat) { }
        public void ExternalAudioSourceRawSample(AudioSamplingRatesEnum samplingRate, uint durationMilliseconds, short[] sample) { }
    }
}
