using NAudio.Wave;
using SIPSorceryMedia.Abstractions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DraveTra.Servicios
{
    public class AudioSink : IAudioSink
    {
        private BufferedWaveProvider _waveProvider;
        private WaveOutEvent _waveOut;

        public event SourceErrorDelegate OnAudioSinkError;

        public Task StartAudio()
        {
            var waveFormat = new WaveFormat(8000, 16, 1); // G711 PCMU

            _waveProvider = new BufferedWaveProvider(waveFormat)
            {
                BufferDuration = TimeSpan.FromSeconds(5),
                DiscardOnBufferOverflow = true
            };

            _waveOut = new WaveOutEvent();
            _waveOut.Init(_waveProvider);
            _waveOut.Play();

            return Task.CompletedTask;
        }

        public void GotAudioSample(short[] sample, AudioSamplingRatesEnum samplingRate, int channels)
        {
            if (_waveProvider == null) return;

            var buffer = new byte[sample.Length * 2];
            Buffer.BlockCopy(sample, 0, buffer, 0, buffer.Length);
            _waveProvider.AddSamples(buffer, 0, buffer.Length);
        }

        public Task CloseAudio()
        {
            _waveOut?.Stop();
            _waveOut?.Dispose();
            _waveOut = null;
            _waveProvider = null;
            return Task.CompletedTask;
        }

        public Task PauseAudio() => Task.CompletedTask;
        public Task ResumeAudio() => Task.CompletedTask;
        public bool IsAudioSinkPaused() => false;

        public void SetAudioSinkFormat(AudioFormat audioFormat)
        {
            // El formato se configura manualmente en StartAudio.
        }

        public List<AudioFormat> GetAudioSinkFormats()
        {
            return new List<AudioFormat>
{
    new AudioFormat(SDPWellKnownMediaFormatsEnum.PCMU) // <- ESTE ES EL FORMATO CORRECTO
};
        }

        // Requeridos por la interfaz
        public void GotAudioRtp(System.Net.IPEndPoint remoteEndPoint, uint ssrc, uint seqnum, uint timestamp, int payloadID, bool marker, byte[] payload)
        {
            // Vacío: estamos usando GotAudioSample en lugar de esto
        }

        public void GotEncodedMediaFrame(EncodedAudioFrame encodedMediaFrame)
        {
            // Usado para audio codificado (opus, g722, etc), no se necesita aquí
        }

        public void RestrictFormats(Func<AudioFormat, bool> filter)
        {
            // No se necesita especificar nada si ya se controla el formato manualmente
        }

        // Métodos Audio Sink
        public Task PauseAudioSink() => PauseAudio();
        public Task ResumeAudioSink() => ResumeAudio();
        public Task StartAudioSink() => StartAudio();
        public Task CloseAudioSink() => CloseAudio();
    }
}
