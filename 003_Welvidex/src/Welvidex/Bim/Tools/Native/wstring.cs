using System;
using System.Runtime.InteropServices;

namespace std
{
    /// <summary>
    /// The native wide string that the unit code passes between its native and managed halves:
    /// a null-terminated UTF-16 buffer in native memory, freed by Dispose.
    /// </summary>
    public unsafe struct wstring : IDisposable
    {
        private char* data;

        public char* c_str()
        {
            if (data == null)
            {
                assign(string.Empty);
            }
            return data;
        }

        public void assign(string text)
        {
            Dispose();
            text ??= string.Empty;
            data = (char*)NativeMemory.Alloc((nuint)(text.Length + 1), sizeof(char));
            text.AsSpan().CopyTo(new Span<char>(data, text.Length));
            data[text.Length] = '\0';
        }

        public void Dispose()
        {
            NativeMemory.Free(data);
            data = null;
        }
    }
}
