// Stand-in for NAudio.WinForms' WaveIn and WaveOut, only the device listing that MainWindow calls.
// It hands on to NAudio.WinMM, which asks winmm.dll for the same devices.
using System;
using System.Runtime.InteropServices;

namespace NAudio.Wave
{
    public static class WaveIn
    {
        public static int DeviceCount => WaveInEvent.DeviceCount;

        public static WaveInCapabilities GetCapabilities(int devNumber) => WaveInEvent.GetCapabilities(devNumber);
    }

    public static class WaveOut
    {
        public static int DeviceCount => WaveInterop.waveOutGetNumDevs();

        public static WaveOutCapabilities GetCapabilities(int devNumber)
        {
            var caps = new WaveOutCapabilities();
            MmException.Try(WaveInterop.waveOutGetDevCaps((IntPtr)devNumber, out caps, Marshal.SizeOf(caps)), "waveOutGetDevCaps");
            return caps;
        }
    }
}
