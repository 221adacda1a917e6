/*
 * Decodes strings by XOR-ing each character with a value built from a 16-byte key. The key is read
 * once from an embedded resource of the executing assembly, and CreateKeyString supplies that
 * resource's name.
 */
#pragma warning disable

using System.Reflection;

internal class StringDecryptor
{
    public static string DecodeString(string value, int key) =>
        StringDecryptor.ResourceTable.Instance.Decode(value, key);

    public static string CreateKeyString()
    {
        var chars = "\u000b)\u001c>".ToCharArray();
        // Every character is XORed with 120, from last to first.
        for (int i = chars.Length - 1; i >= 0; i--)
            chars[i] = (char)(chars[i] ^ 120);
        return new string(chars);
    }

    private sealed class ResourceTable
    {
        private static readonly StringDecryptor.NameProvider _nameProvider = new StringDecryptor.NameProvider(StringDecryptor.CreateKeyString);
        public static readonly StringDecryptor.ResourceTable Instance = new StringDecryptor.ResourceTable();
        private byte[] _key;

        private ResourceTable()
        {
            using var stream = System.Reflection.Assembly.GetExecutingAssembly()
                                   .GetManifestResourceStream(_nameProvider());
            if (stream != null)
            {
                _key = new byte[16];
                // Only the first 16 bytes are read; _key stays unset if the resource is absent.
                stream.Read(_key, 0, _key.Length);
            }
        }

        public string Decode(string a, int b)
        {
            var chars = a.ToCharArray();
            for (int i = chars.Length - 1; i >= 0; i--)
                chars[i] = (char)(chars[i] ^ (char)(_key[b & 15] | b));
            return new string(chars);
        }
    }

    private delegate string NameProvider();
}
