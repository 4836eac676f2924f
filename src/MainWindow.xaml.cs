/*
 * A WPF window that simulates two push-to-talk radios over UDP. Joystick buttons key transmission
 * on radio 1 or 2, and microphone audio is captured at 16 kHz mono and sent with a leading channel
 * byte. Received packets go into each radio whose selected channel matches that byte. One side
 * creates a room by binding the fixed port and sharing its address as a Base64 code; others join
 * by decoding that code and sending a greeting, and the server relays each packet to its other
 * known clients. Each playback chain runs buffer, then RadioFilterProvider, then panner, then
 * output. Background tasks poll the joystick and socket, pass UI work to the dispatcher, and stop
 * when their flag clears or the shared joystick or socket field is replaced.
 */
using NAudio.Dsp;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using SharpDX.DirectInput;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RadioCombatSim
{
    public partial class MainWindow : Window
    {
        // Motores de Audio (Radio 1 y Radio 2)
        private WaveInEvent? waveIn;
        /// <summary>
        /// One output per radio; both are opened on the same speaker device index.
        /// </summary>
        private WaveOutEvent? waveOutR1, waveOutR2;
        /// <summary>
        /// Fed by the network receiver and by local microphone loopback while transmitting; the 16
        /// kHz mono 16-bit format matches what is sent on the wire.
        /// </summary>
        private BufferedWaveProvider? bufferR1, bufferR2;
        /// <summary>
        /// Kept as fields so the pan combo boxes can move each radio left, center or right during
        /// playback.
        /// </summary>
        private PanningSampleProvider? panR1, panR2;

        // Mando y Asignación
        private readonly DirectInput _directInput = new DirectInput();
        /// <summary>
        /// Replacing this field makes an older listening loop exit and release its own device.
        /// </summary>
        private Joystick? _joystick;
        private bool _escuchandoJoystick = false;
        /// <summary>
        /// Button index for each radio's PTT; -1 means unassigned, and the listening loop then
        /// treats that PTT as never pressed.
        /// </summary>
        private int _pttRadio1 = -1;
        private int _pttRadio2 = -1;
        /// <summary>
        /// Cleared by the assignment loop once a new button press is seen, which ends its wait.
        /// </summary>
        private bool _modoAsignacion = false;
        private int _radioAsignando = 0; // 1 o 2

        // Red
        private UdpClient? _udpClient;
        /// <summary>
        /// Gates the receive loop and outgoing sends; AbrirTransmision refuses to start while it is
        /// false.
        /// </summary>
        private bool _conectadoEnRed = false;
        /// <summary>
        /// When true, audio and squelch go to every entry in _clientesConectados instead of to
        /// _servidorEndPoint.
        /// </summary>
        private bool _esServidor = false;
        /// <summary>
        /// Filled by the server with each new sender endpoint as packets arrive; the list also
        /// serves as its own lock object.
        /// </summary>
        private List<IPEndPoint> _clientesConectados = new List<IPEndPoint>();
        private IPEndPoint? _servidorEndPoint;
        private const int PUERTO_RADIO = 7777;

        /// <summary>
        /// Radio currently keyed. It decides which PTT release closes transmission and which
        /// channel the squelch goes to; it is 0 before any transmission.
        /// </summary>
        private int _radioActivaTx = 0; // 1 o 2

        public MainWindow()
        {
            InitializeComponent();
            CargarDispositivos();
        }

        /// <summary>
        /// Combo entries are added in enumeration order, so a selected index equals the NAudio
        /// device number or the DirectInput list position used later. The first entry is selected
        /// when any exist.
        /// </summary>
        private void CargarDispositivos()
        {
            for (int i = 0; i < WaveIn.DeviceCount; i++) CmbMic.Items.Add(WaveIn.GetCapabilities(i).ProductName);
            if (CmbMic.Items.Count > 0) CmbMic.SelectedIndex = 0;

            for (int i = 0; i < WaveOut.DeviceCount; i++) CmbSpeaker.Items.Add(WaveOut.GetCapabilities(i).ProductName);
            if (CmbSpeaker.Items.Count > 0) CmbSpeaker.SelectedIndex = 0;

            // Later code enumerates again with the same flags and indexes into that list, so it
            // relies on the device order staying the same between calls.
            foreach (var device in _directInput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly))
                CmbJoystick.Items.Add(device.InstanceName);
            if (CmbJoystick.Items.Count > 0) CmbJoystick.SelectedIndex = 0;
        }

        // --- LOGICA DE ASIGNACIÓN DE PTT (1 Y 2) ---
        private void BtnAsignarR1_Click(object sender, RoutedEventArgs e) { IniciarAsignacion(1, BtnAsignarR1, TxtPttR1); }
        private void BtnAsignarR2_Click(object sender, RoutedEventArgs e) { IniciarAsignacion(2, BtnAsignarR2, TxtPttR2); }

        /// <summary>
        /// Learns a PTT button. It opens a temporary joystick and records every button held during
        /// about 0.5 s (50 polls of 10 ms). It then waits for a button that was not held and stores
        /// its index. Buttons held during calibration are ignored, so one resting in the pressed
        /// state can't be chosen.
        /// </summary>
        private async void IniciarAsignacion(int radioId, Button btn, TextBlock txt)
        {
            if (CmbJoystick.SelectedIndex == -1) return;
            btn.Content = "Calibrando...";
            btn.Background = Brushes.Gray;
            _modoAsignacion = true;
            _radioAsignando = radioId;

            var devices = _directInput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly);
            // A separate device instance from _joystick, so assignment can run while the listening
            // loop holds its own.
            Joystick joyTemp = new Joystick(_directInput, devices[CmbJoystick.SelectedIndex].InstanceGuid);
            joyTemp.Acquire();

            int botonDetectado = -1;
            await Task.Run(() =>
            {
                // Sized for up to 128 buttons; the scan loops use the state's own button count.
                bool[] estadoInicial = new bool[128];
                for (int i = 0; i < 50; i++)
                {
                    joyTemp.Poll();
                    var state = joyTemp.GetCurrentState();
                    for (int j = 0; j < state.Buttons.Length; j++) if (state.Buttons[j]) estadoInicial[j] = true;
                    Thread.Sleep(10);
                }

                // The background task can't touch WPF controls directly, so UI changes go through
                // the dispatcher.
                Dispatcher.Invoke(() => { btn.Content = "¡PULSA AHORA!"; btn.Background = Brushes.Orange; });

                // The break only leaves the button scan; the cleared flag is what ends this loop.
                while (_modoAsignacion)
                {
                    joyTemp.Poll();
                    var state = joyTemp.GetCurrentState();
                    for (int i = 0; i < state.Buttons.Length; i++)
                    {
                        if (state.Buttons[i] && !estadoInicial[i])
                        {
                            botonDetectado = i;
                            _modoAsignacion = false;
                            break;
                        }
                    }
                    Thread.Sleep(10);
                }
            });

            // After the await, execution is back on the UI thread, so the button and text updates
            // below can run directly.
            joyTemp.Unacquire();
            joyTemp.Dispose();

            // If no new button was detected, the earlier assignment for this radio stays in place.
            if (botonDetectado != -1)
            {
                if (radioId == 1) _pttRadio1 = botonDetectado;
                if (radioId == 2) _pttRadio2 = botonDetectado;
                txt.Text = $"Botón: {botonDetectado}";
            }

            btn.Content = $"Asignar PTT {radioId}";
            btn.Background = new SolidColorBrush(Color.FromRgb(68, 68, 68));
        }

        /// <summary>
        /// Polls every 10 ms and acts only on press and release edges. A press opens a radio only
        /// while the other radio's PTT is not held. A release closes only the radio that is
        /// transmitting. Example: hold PTT1 to open radio 1, then press PTT2, which is ignored
        /// because PTT1 is held; releasing PTT1 closes radio 1, and radio 2 stays silent until PTT2
        /// is pressed again.
        /// </summary>
        private void IniciarEscuchaJoystick()
        {
            if (CmbJoystick.SelectedIndex == -1) return;
            var devices = _directInput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly);
            _joystick = new Joystick(_directInput, devices[CmbJoystick.SelectedIndex].InstanceGuid);
            _joystick.Acquire();
            _escuchandoJoystick = true;
            // The loop keeps this local copy and exits once _joystick points elsewhere, then
            // disposes only this copy.
            var joystick = _joystick;

            Task.Run(() =>
            {
                bool estadoAnterior1 = false;
                bool estadoAnterior2 = false;

                while (_escuchandoJoystick && joystick == _joystick)
                {
                    joystick.Poll();
                    var state = joystick.GetCurrentState();

                    bool pttActivo1 = _pttRadio1 != -1 && state.Buttons[_pttRadio1];
                    bool pttActivo2 = _pttRadio2 != -1 && state.Buttons[_pttRadio2];

                    // Lógica Radio 1
                    if (pttActivo1 && !estadoAnterior1 && !pttActivo2)
                    {
                        // AbrirTransmision also returns early if a capture is already open.
                        Dispatcher.Invoke(() => AbrirTransmision(1));
                    }
                    else if (!pttActivo1 && estadoAnterior1 && _radioActivaTx == 1)
                    {
                        Dispatcher.Invoke(() => CerrarTransmision());
                    }

                    // Lógica Radio 2
                    if (pttActivo2 && !estadoAnterior2 && !pttActivo1)
                    {
                        Dispatcher.Invoke(() => AbrirTransmision(2));
                    }
                    else if (!pttActivo2 && estadoAnterior2 && _radioActivaTx == 2)
                    {
                        Dispatcher.Invoke(() => CerrarTransmision());
                    }

                    estadoAnterior1 = pttActivo1;
                    estadoAnterior2 = pttActivo2;
                    Thread.Sleep(10);
                }
                // Releases the device once the loop ends.
                joystick.Unacquire(); joystick.Dispose();
            });
        }

        // --- RED UDP CON SEPARACIÓN DE CANALES ---
        private async Task<string> GenerarCodigoSalaAsync()
        {
            // The room code is the Base64 of the UTF-8 text of the public IP, looked up over
            // HTTPS. On any failure it falls back to the first local IPv4 address, and then to an
            // empty string.
            try
            {
                using var client = new HttpClient();
                string publicIp = await client.GetStringAsync("https://api.ipify.org");
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(publicIp.Trim()));
            }
            catch
            {
                foreach (var ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                    if (ip.AddressFamily == AddressFamily.InterNetwork) return Convert.ToBase64String(Encoding.UTF8.GetBytes(ip.ToString()));
                return "";
            }
        }

        /// <summary>
        /// Binding the fixed port comes first; if that fails, a message is shown and no state
        /// changes. Server flags are set before the code is awaited, and the audio chains and
        /// listeners start only after the code is shown.
        /// </summary>
        private async void BtnCrearSala_Click(object sender, RoutedEventArgs e)
        {
            try { _udpClient = new UdpClient(PUERTO_RADIO); }
            catch (SocketException) { MessageBox.Show($"No se puede abrir el puerto {PUERTO_RADIO}."); return; }
            _esServidor = true; _conectadoEnRed = true;
            TxtStatus.Text = "Generando código...";
            TxtCodigoSala.Text = await GenerarCodigoSalaAsync();

            PrepararAltavocesDuales();
            IniciarEscuchaRed(); IniciarEscuchaJoystick();
            TxtStatus.Text = "SERVIDOR ACTIVO"; TxtStatus.Foreground = Brushes.LightGreen;
        }

        /// <summary>
        /// Any failure in decoding the code, parsing the IP or sending ends in the catch, which
        /// shows the invalid-code message.
        /// </summary>
        private void BtnUnirseSala_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string ip = Encoding.UTF8.GetString(Convert.FromBase64String(TxtCodigoSala.Text.Trim()));
                _servidorEndPoint = new IPEndPoint(IPAddress.Parse(ip), PUERTO_RADIO);
                _esServidor = false; _conectadoEnRed = true;
                _udpClient?.Close();
                // Port 0 takes an ephemeral local port; the server learns it from the source of
                // the greeting.
                _udpClient = new UdpClient(0);
                byte[] data = Encoding.UTF8.GetBytes("HOLA");
                // The greeting makes the server add this endpoint to its client list, so relayed
                // audio reaches this client afterwards.
                _udpClient.Send(data, data.Length, _servidorEndPoint);

                PrepararAltavocesDuales();
                IniciarEscuchaRed(); IniciarEscuchaJoystick();
                TxtStatus.Text = "CONECTADO A LA SALA"; TxtStatus.Foreground = Brushes.LightSkyBlue;
            }
            catch { MessageBox.Show("Código inválido."); }
        }

        /// <summary>
        /// Receive loop. Byte 0 of each packet is the channel index. The rest is either 16-bit PCM
        /// audio or the text "SQUELCH".
        /// </summary>
        private void IniciarEscuchaRed()
        {
            Task.Run(() =>
            {
                IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
                // Receive blocks, so the exit condition is checked only after the next packet or
                // exception.
                var udp = _udpClient!;
                while (_conectadoEnRed && udp == _udpClient)
                {
                    try
                    {
                        byte[] receivedData = udp.Receive(ref remoteEP);

                        // Reenviar a todos los demás clientes si soy servidor
                        if (_esServidor)
                        {
                            // Relaying happens before the greeting check below, so greetings are
                            // forwarded too and receivers drop them there.
                            lock (_clientesConectados) if (!_clientesConectados.Contains(remoteEP)) _clientesConectados.Add(remoteEP);

                            foreach (var cliente in _clientesConectados)
                                if (!cliente.Equals(remoteEP)) _udpClient.Send(receivedData, receivedData.Length, cliente);
                        }

                        // "HOLA" is 4 bytes, so only packets shorter than 5 bytes are compared as
                        // text.
                        if (receivedData.Length < 5 && Encoding.UTF8.GetString(receivedData) == "HOLA") continue;

                        // El primer byte del paquete es el Canal (0-7) de destino
                        byte canalRecibido = receivedData[0];

                        // Extraer el audio real (omitiendo el primer byte del canal)
                        byte[] audioReal = new byte[receivedData.Length - 1];
                        // Skips the channel byte.
                        Buffer.BlockCopy(receivedData, 1, audioReal, 0, audioReal.Length);

                        bool paraR1 = false;
                        bool paraR2 = false;

                        // LA MAGIA: Comprobar si el canal coincide con las interfaces de la GUI en tiempo real
                        Dispatcher.Invoke(() =>
                        {
                            // Dispatcher.Invoke is synchronous, so both flags are set before they
                            // are used. If both radios are on the received channel, the packet
                            // plays on both.
                            if (CmbCanalR1.SelectedIndex == canalRecibido) paraR1 = true;
                            if (CmbCanalR2.SelectedIndex == canalRecibido) paraR2 = true;
                        });

                        // Si el paquete es muy corto, puede ser una orden de squelch
                        if (audioReal.Length < 20)
                        {
                            // "SQUELCH" is 7 bytes. A 20 ms capture at 16 kHz 16-bit is 320
                            // samples, or 640 bytes, so audio payloads are normally far above 20
                            // bytes. Short payloads that are not squelch are dropped.
                            if (Encoding.UTF8.GetString(audioReal) == "SQUELCH")
                                Dispatcher.Invoke(() => ReproducirSquelchLocal(paraR1, paraR2));
                            continue;
                        }

                        // Inyección direccionada
                        if (paraR1) bufferR1?.AddSamples(audioReal, 0, audioReal.Length);
                        // When neither radio matches the channel, the audio is discarded.
                        if (paraR2) bufferR2?.AddSamples(audioReal, 0, audioReal.Length);
                    }
                    catch { }
                }
            });
        }

        // --- AUDIO DUAL ---
        private void PrepararAltavocesDuales()
        {
            // Chains are built only once; creating or joining again reuses them.
            if (waveOutR1 != null) return;
            int devR = CmbSpeaker.SelectedIndex;

            // Radio 1
            bufferR1 = new BufferedWaveProvider(new WaveFormat(16000, 1)) { DiscardOnBufferOverflow = true };
            // Converted to float samples so the filter can process them.
            var filteredR1 = new RadioFilterProvider(bufferR1.ToSampleProvider());
            panR1 = new PanningSampleProvider(filteredR1) { Pan = ObtenerPaneo(CmbPanR1.SelectedIndex) };
            waveOutR1 = new WaveOutEvent { DeviceNumber = devR }; // Nota: Si usas mono-dispositivo, ambos van al mismo provider base, pero pan separado.
            waveOutR1.Init(panR1);
            waveOutR1.Volume = (float)(SldVolR1.Value / 100.0);
            waveOutR1.Play();

            // Radio 2
            bufferR2 = new BufferedWaveProvider(new WaveFormat(16000, 1)) { DiscardOnBufferOverflow = true };
            var filteredR2 = new RadioFilterProvider(bufferR2.ToSampleProvider());
            panR2 = new PanningSampleProvider(filteredR2) { Pan = ObtenerPaneo(CmbPanR2.SelectedIndex) };
            waveOutR2 = new WaveOutEvent { DeviceNumber = devR };
            waveOutR2.Init(panR2);
            waveOutR2.Volume = (float)(SldVolR2.Value / 100.0);
            waveOutR2.Play();
        }

        /// <summary>
        /// Index 1 maps to left (-1) and index 2 to right (1); index 0 or any other value gives
        /// center.
        /// </summary>
        private float ObtenerPaneo(int index)
        {
            if (index == 1) return -1.0f; // Izq
            if (index == 2) return 1.0f;  // Der
            return 0.0f;                  // Centro
        }

        // Eventos de Interfaz para Audio
        private void SldVolR1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) { if (waveOutR1 != null) waveOutR1.Volume = (float)(e.NewValue / 100.0); }
        private void SldVolR2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) { if (waveOutR2 != null) waveOutR2.Volume = (float)(e.NewValue / 100.0); }
        private void CmbPanR1_SelectionChanged(object sender, SelectionChangedEventArgs e) { if (panR1 != null) panR1.Pan = ObtenerPaneo(CmbPanR1.SelectedIndex); }
        private void CmbPanR2_SelectionChanged(object sender, SelectionChangedEventArgs e) { if (panR2 != null) panR2.Pan = ObtenerPaneo(CmbPanR2.SelectedIndex); }
        private void SldEstatica_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Example: a slider value of 40 gives 40 / 2000 = 0.02, the default. The field is
            // static, so this changes every filter instance, including the squelch one.
            RadioFilterProvider.VolumenEstatica = (float)(e.NewValue / 2000.0);
        }

        /// <summary>
        /// Returns if a capture is already open or there is no connection. The channel is read once
        /// here, so changing the combo mid-transmission does not move this transmission.
        /// </summary>
        private void AbrirTransmision(int radioId)
        {
            if (waveIn != null || !_conectadoEnRed) return;
            _radioActivaTx = radioId;

            // Guardamos el canal de destino en el que estamos (0-7)
            byte canalDestino = (byte)(radioId == 1 ? CmbCanalR1.SelectedIndex : CmbCanalR2.SelectedIndex);

            // 20 ms buffers give about 640-byte chunks, so each packet is about 641 bytes with the
            // channel byte.
            waveIn = new WaveInEvent { DeviceNumber = CmbMic.SelectedIndex, WaveFormat = new WaveFormat(16000, 1), BufferMilliseconds = 20 };
            waveIn.DataAvailable += (s, args) => {
                // Local loopback plays your own voice into the keyed radio's buffer.
                if (radioId == 1) bufferR1?.AddSamples(args.Buffer, 0, args.BytesRecorded);
                else bufferR2?.AddSamples(args.Buffer, 0, args.BytesRecorded);

                // Preparamos el paquete inyectando el byte del canal AL PRINCIPIO
                byte[] packet = new byte[args.BytesRecorded + 1];
                packet[0] = canalDestino;
                Buffer.BlockCopy(args.Buffer, 0, packet, 1, args.BytesRecorded);

                // Clients send only to the server, which relays to the other clients.
                if (_esServidor) lock (_clientesConectados) foreach (var c in _clientesConectados) _udpClient!.Send(packet, packet.Length, c);
                else _udpClient!.Send(packet, packet.Length, _servidorEndPoint);
            };
            waveIn.StartRecording();
        }

        /// <summary>
        /// Stops capture, sends a squelch to the keyed radio's currently selected channel, then
        /// plays the squelch locally.
        /// </summary>
        private void CerrarTransmision()
        {
            if (waveIn != null) { waveIn.StopRecording(); waveIn.Dispose(); waveIn = null; }

            byte canalDestino = (byte)(_radioActivaTx == 1 ? CmbCanalR1.SelectedIndex : CmbCanalR2.SelectedIndex);
            byte[] squelchOrder = Encoding.UTF8.GetBytes("SQUELCH");
            // One channel byte plus 7 text bytes gives 8 bytes; the receiver sees a 7-byte
            // payload, below its 20-byte threshold.
            byte[] finalPacket = new byte[squelchOrder.Length + 1];
            finalPacket[0] = canalDestino;
            Buffer.BlockCopy(squelchOrder, 0, finalPacket, 1, squelchOrder.Length);

            if (_conectadoEnRed)
            {
                if (_esServidor) lock (_clientesConectados) foreach (var c in _clientesConectados) _udpClient!.Send(finalPacket, finalPacket.Length, c);
                else _udpClient!.Send(finalPacket, finalPacket.Length, _servidorEndPoint);
            }

            // Reproducir squelch local solo en la radio activa
            bool activeR1 = _radioActivaTx == 1;
            // Only radio 1 gives (true, false); any other value, including 0, gives (false, true).
            ReproducirSquelchLocal(activeR1, !activeR1);
        }

        /// <summary>
        /// Plays 150 ms of white noise at gain 0.2 through the radio filter on a separate output,
        /// always centered. The flags only decide whether it plays, not which side it plays on.
        /// </summary>
        private async void ReproducirSquelchLocal(bool enRadio1, bool enRadio2)
        {
            if (!enRadio1 && !enRadio2) return;

            var squelchWave = new SignalGenerator(16000, 1)
            {
                Type = SignalGeneratorType.White,
                Gain = 0.2
            };

            var filtro = new RadioFilterProvider(squelchWave);
            var pan = new PanningSampleProvider(filtro) { Pan = 0.0f }; // Por defecto al centro para el pitido local

            var squelchOut = new WaveOutEvent { DeviceNumber = CmbSpeaker.SelectedIndex };
            squelchOut.Init(pan);
            squelchOut.Play();

            // Awaiting the delay keeps the UI thread free while the burst plays.
            await Task.Delay(150);
            squelchOut.Stop();
            squelchOut.Dispose();
        }
    }

    /// <summary>
    /// Makes audio sound like a radio. It band-limits with a 300 Hz high-pass and two low-passes
    /// (2500 and 3000 Hz), soft-clips with tanh, quantizes, adds static and applies a fixed 0.6
    /// gain. Filter state is kept per instance, so each chain needs its own.
    /// </summary>
    public class RadioFilterProvider : ISampleProvider
    {
        private readonly ISampleProvider origenDelAudio;
        public WaveFormat WaveFormat => origenDelAudio.WaveFormat;
        private readonly BiQuadFilter filtroGraves, filtroAgudos1, filtroAgudos2;
        /// <summary>
        /// Shared by all instances and read on every sample.
        /// </summary>
        public static float VolumenEstatica = 0.02f;
        private readonly Random generadorDeRuido = new Random();

        public RadioFilterProvider(ISampleProvider origen)
        {
            origenDelAudio = origen;
            // Filters use the source's sample rate, so they fit any source rate.
            filtroGraves = BiQuadFilter.HighPassFilter(WaveFormat.SampleRate, 300, 1.5f);
            filtroAgudos1 = BiQuadFilter.LowPassFilter(WaveFormat.SampleRate, 2500, 1.2f);
            filtroAgudos2 = BiQuadFilter.LowPassFilter(WaveFormat.SampleRate, 3000, 1.2f);
        }

        public int Read(float[] buffer, int offset, int count)
        {
            // Only the samples actually read are processed, and the same count is returned, so the
            // end of the stream passes through.
            int samplesRead = origenDelAudio.Read(buffer, offset, count);
            for (int i = 0; i < samplesRead; i++)
            {
                float valor = buffer[offset + i];
                valor = filtroGraves.Transform(valor);
                valor = filtroAgudos1.Transform(valor);
                valor = filtroAgudos2.Transform(valor);

                // Distorsión Suave
                valor = (float)Math.Tanh(valor * 6.0f);

                // Bitcrush
                float bitLevels = 12f;
                // Example: 0.1 times 6 is 0.6, and tanh gives about 0.537; 0.537 × 12 = 6.44,
                // which rounds to 6, so the value becomes 0.5.
                valor = (float)Math.Round(valor * bitLevels) / bitLevels;

                // Uniform noise in ±VolumenEstatica; continuing the example, (0.5 + noise) × 0.6
                // is about 0.3.
                float ruido = (float)(generadorDeRuido.NextDouble() * 2 - 1) * VolumenEstatica;
                // Volumen de salida igualado a 0.6
                buffer[offset + i] = (valor + ruido) * 0.6f;
            }
            return samplesRead;
        }
    }
}
