/*
 * Records from the default input device into one unmanaged buffer and turns what was captured into
 * a WAV stream. Start opens the device, hands the driver that buffer through a prepared header,
 * and starts input. Stop halts input, reads how many bytes the driver wrote from the header, and
 * writes them behind a 44-byte RIFF header. The calls run in the order Start, Stop, Dispose, and
 * Dispose releases the device, header and buffer. The three handle fields are the state shared by
 * these methods.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace Welvidex.AIAssistant.WPF.Controls;

/// <summary>
/// Records the default microphone through the Windows multimedia API (winmm.dll, Windows only) in the format
/// AssistantService.TranscribeAudioAsync expects: 16 kHz, 16-bit, mono PCM, handed back as a WAV stream.
/// One recording lasts at most <see cref="MaxSeconds"/> seconds.
/// </summary>
internal sealed class MicrophoneRecorder : IDisposable
{
    /// <summary>
    /// The single buffer is sized for this many seconds, so nothing past this length can be
    /// captured.
    /// </summary>
    public const int MaxSeconds = 120;
    private const int SampleRate = 16_000;
    /// <summary>
    /// 16,000 samples per second × 2 bytes × 120 seconds = 3,840,000 bytes.
    /// </summary>
    private const int BufferBytes = SampleRate * 2 * MaxSeconds;

    /// <summary>
    /// Zero means not held, and Dispose tests each handle against zero before releasing it.
    /// </summary>
    private IntPtr _device;
    private IntPtr _buffer;
    private IntPtr _header;

    /// <summary>
    /// Sequential layout keeps the fields in the order of the native wave format structure, and
    /// Size stays 0 because PCM has no extra format bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct WaveFormat
    {
        public short FormatTag, Channels;
        public int SamplesPerSec, AvgBytesPerSec;
        public short BlockAlign, BitsPerSample, Size;
    }

    /// <summary>
    /// Mirrors the native wave header, whose BytesRecorded the driver fills in while it writes into
    /// Data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct WaveHeader
    {
        public IntPtr Data;
        public int BufferLength, BytesRecorded;
        public IntPtr User;
        public int Flags, Loops;
        public IntPtr Next, Reserved;
    }

    [DllImport("winmm.dll")] private static extern int waveInOpen(out IntPtr device, int deviceId, ref WaveFormat format, IntPtr callback, IntPtr instance, int flags);
    [DllImport("winmm.dll")] private static extern int waveInPrepareHeader(IntPtr device, IntPtr header, int size);
    [DllImport("winmm.dll")] private static extern int waveInUnprepareHeader(IntPtr device, IntPtr header, int size);
    [DllImport("winmm.dll")] private static extern int waveInAddBuffer(IntPtr device, IntPtr header, int size);
    [DllImport("winmm.dll")] private static extern int waveInStart(IntPtr device);
    [DllImport("winmm.dll")] private static extern int waveInReset(IntPtr device);
    [DllImport("winmm.dll")] private static extern int waveInClose(IntPtr device);

    public void Start()
    {
        // FormatTag 1 is PCM, and one channel of 2-byte samples gives BlockAlign 2 and 16,000 × 2
        // = 32,000 bytes per second.
        var format = new WaveFormat { FormatTag = 1, Channels = 1, SamplesPerSec = SampleRate, AvgBytesPerSec = SampleRate * 2, BlockAlign = 2, BitsPerSample = 16 };
        // Device id -1 asks the wave mapper for the default input, and flags 0 register no
        // callback, so progress is only read back from the header in Stop.
        Check(waveInOpen(out _device, -1, ref format, IntPtr.Zero, IntPtr.Zero, 0));
        // The driver writes into this memory while recording, so it is allocated outside the
        // garbage-collected heap, where it cannot be moved.
        _buffer = Marshal.AllocHGlobal(BufferBytes);
        _header = Marshal.AllocHGlobal(Marshal.SizeOf<WaveHeader>());
        // Only Data and BufferLength are set, and BytesRecorded starts at 0.
        Marshal.StructureToPtr(new WaveHeader { Data = _buffer, BufferLength = BufferBytes }, _header, false);
        // The header must be prepared before it is added and added before input starts. If any
        // step throws, the handles already set stay in their fields until Dispose releases them.
        Check(waveInPrepareHeader(_device, _header, Marshal.SizeOf<WaveHeader>()));
        Check(waveInAddBuffer(_device, _header, Marshal.SizeOf<WaveHeader>()));
        Check(waveInStart(_device));
    }

    /// <summary>Stops recording and returns what was recorded as a WAV stream at position 0.</summary>
    public MemoryStream Stop()
    {
        // Resetting stops input and returns the buffer, so the header's BytesRecorded is final
        // when it is read on the next line.
        Check(waveInReset(_device));
        var recorded = Marshal.PtrToStructure<WaveHeader>(_header).BytesRecorded;
        var samples = new byte[recorded];
        Marshal.Copy(_buffer, samples, 0, recorded);

        var wav = new MemoryStream();
        using (var writer = new BinaryWriter(wav, System.Text.Encoding.ASCII, leaveOpen: true))
        {
            // The RIFF size is the file length minus 8. For one second of sound, 32,000 bytes are
            // recorded and the size written is 36 + 32,000 = 32,036.
            writer.Write("RIFF"u8); writer.Write(36 + recorded); writer.Write("WAVE"u8);
            writer.Write("fmt "u8); writer.Write(16); writer.Write((short)1); writer.Write((short)1);
            writer.Write(SampleRate); writer.Write(SampleRate * 2); writer.Write((short)2); writer.Write((short)16);
            writer.Write("data"u8); writer.Write(recorded); writer.Write(samples);
        }
        // The stream is rewound so that a reader starts at the RIFF header.
        wav.Position = 0;
        return wav;
    }

    /// <summary>
    /// The header is unprepared before the device is closed. Each handle is zeroed after release,
    /// so a second call does nothing.
    /// </summary>
    public void Dispose()
    {
        if (_device != IntPtr.Zero)
        {
            waveInReset(_device);
            if (_header != IntPtr.Zero) waveInUnprepareHeader(_device, _header, Marshal.SizeOf<WaveHeader>());
            waveInClose(_device);
            _device = IntPtr.Zero;
        }
        if (_header != IntPtr.Zero) { Marshal.FreeHGlobal(_header); _header = IntPtr.Zero; }
        if (_buffer != IntPtr.Zero) { Marshal.FreeHGlobal(_buffer); _buffer = IntPtr.Zero; }
    }

    /// <summary>
    /// Every winmm call here returns 0 on success, and any other code becomes an exception that
    /// carries that number.
    /// </summary>
    private static void Check(int result)
    {
        if (result != 0) throw new InvalidOperationException($"The microphone could not be used (winmm error {result}).");
    }
}
