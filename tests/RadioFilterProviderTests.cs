/*
 * Checks that the radio filter keeps a 1 kHz tone audible and quantized, weakens tones far outside
 * the voice band, and outputs silence or bounded noise when nothing is buffered. Each test first
 * sets the shared static volume, then builds a fresh filter from synthesized samples, reads one
 * block and measures it.
 */
using NAudio.Wave;
using RadioCombatSim;
using System;
using System.Linq;
using Xunit;

namespace RadioCombatSim.Tests
{
    // Una sola clase: VolumenEstatica es compartido y xunit no ejecuta en paralelo los tests de una misma clase
    public class RadioFilterProviderTests
    {
        // Como en PrepararAltavocesDuales: audio PCM de 16 kHz mono (lo que llega por red) en un BufferedWaveProvider
        private static RadioFilterProvider Radio(float[] muestras)
        {
            var buffer = new BufferedWaveProvider(new WaveFormat(16000, 1)) { DiscardOnBufferOverflow = true };
            byte[] pcm = new byte[muestras.Length * 2];
            // Each float becomes a 16-bit PCM sample, so 0.5 turns into 16383 and fills two bytes.
            for (int i = 0; i < muestras.Length; i++) BitConverter.GetBytes((short)(muestras[i] * short.MaxValue)).CopyTo(pcm, i * 2);
            buffer.AddSamples(pcm, 0, pcm.Length);
            return new RadioFilterProvider(buffer.ToSampleProvider());
        }

        /// <summary>
        /// One second of sine at amplitude 0.5.
        /// </summary>
        private static float[] Tono(double frecuencia) =>
            Enumerable.Range(0, 16000).Select(i => (float)(0.5 * Math.Sin(2 * Math.PI * frecuencia * i / 16000))).ToArray();

        // Como SldEstatica_ValueChanged
        private static void Estatica(double valorSlider) => RadioFilterProvider.VolumenEstatica = (float)(valorSlider / 2000.0);

        private static float[] Leer(RadioFilterProvider radio, int cuantas)
        {
            var salida = new float[cuantas];
            // Read must report every requested sample even when the buffer holds fewer, as the
            // empty-input test relies on.
            Assert.Equal(cuantas, radio.Read(salida, 0, cuantas));
            return salida;
        }

        /// <summary>
        /// The first 1600 samples (0.1 s) are skipped so the filter's start-up transient does not
        /// count.
        /// </summary>
        private static double Rms(float[] s) => Math.Sqrt(s.Skip(1600).Average(x => (double)x * x));

        [Fact]
        public void VozDeRadio_AudibleDentroDe06YEnLosEscalonesDelBitcrush()
        {
            Estatica(0);
            float[] salida = Leer(Radio(Tono(1000)), 16000);

            Assert.True(Rms(salida) > 0.3);
            Assert.All(salida, x => Assert.InRange(x, -0.6f, 0.6f));
            // Every output must be a whole multiple of 0.05 to three decimals, so 0.25 passes as
            // five steps.
            Assert.All(salida, x => Assert.Equal(Math.Round(x / (0.6 / 12)), x / (0.6 / 12), 3));
        }

        [Fact]
        public void Banda_GravesYAgudosFueraDe300a3000HzSalenMuchoMasDebiles()
        {
            Estatica(0);
            double dentro = Rms(Leer(Radio(Tono(1000)), 16000));

            // Out-of-band tones must fall below a quarter of the 1 kHz RMS.
            Assert.True(Rms(Leer(Radio(Tono(50)), 16000)) < dentro / 4);
            Assert.True(Rms(Leer(Radio(Tono(7000)), 16000)) < dentro / 4);
        }

        [Fact]
        public void Estatica_SilencioSinEstaticaYRuidoAcotadoConEstatica()
        {
            Estatica(0);
            Assert.All(Leer(Radio(new float[0]), 4000), x => Assert.Equal(0f, x));

            // Slider 100 gives a volume of 0.05, so the noise must stay within ±0.03.
            Estatica(100);
            float[] ruido = Leer(Radio(new float[0]), 4000);
            Assert.All(ruido, x => Assert.InRange(x, -0.6f * RadioFilterProvider.VolumenEstatica, 0.6f * RadioFilterProvider.VolumenEstatica));
            // More than 100 distinct values shows the noise is not a constant offset.
            Assert.True(ruido.Distinct().Count() > 100);
        }
    }
}
