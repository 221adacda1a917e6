using System.ComponentModel;
using System.IO;
using System.Linq;
using Welvidex.Bim.Tools.Managed;

namespace AlveRo.Gui
{
    /// <summary>
    /// The content of a rich tooltip, kept in a translation as tokens:
    /// "&lt;H&gt;header&lt;S&gt;short description&lt;L&gt;long description&lt;P&gt;picture".
    /// Text without tokens is a plain tooltip, read as the short description. A picture without a
    /// folder lies in the translator's tooltip images folder.
    /// </summary>
    public class SuperTooltipData : INotifyPropertyChanged
    {
        private static readonly string[] tokens = { "<H>", "<S>", "<L>", "<P>" };

        private readonly int translatorId;
        private string header = string.Empty;
        private string shortDesc = string.Empty;
        private string longDesc = string.Empty;
        private string picture = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public SuperTooltipData(int translatorId)
        {
            this.translatorId = translatorId;
        }

        public SuperTooltipData(int translatorId, string encodedData) : this(translatorId)
        {
            SetData(encodedData);
        }

        public string Header { get => header; set => Set(ref header, value, nameof(Header)); }
        public string ShortDesc { get => shortDesc; set => Set(ref shortDesc, value, nameof(ShortDesc)); }
        public string LongDesc { get => longDesc; set => Set(ref longDesc, value, nameof(LongDesc)); }
        public string Picture { get => picture; set => Set(ref picture, value, nameof(Picture)); }

        public string PictureFullPath
        {
            get
            {
                if (string.IsNullOrEmpty(Picture) || Path.IsPathRooted(Picture))
                    return Picture;
                string folder = GetSTTImagesPath(translatorId);
                return string.IsNullOrEmpty(folder) ? Picture : Path.Combine(folder, Picture);
            }
        }

        public void SetData(string data)
        {
            data = data ?? string.Empty;
            bool hasTokens = HasTokens(data);
            Header = hasTokens ? ExtractToken(data, "<H>") : string.Empty;
            ShortDesc = hasTokens ? ExtractToken(data, "<S>") : data;
            LongDesc = hasTokens ? ExtractToken(data, "<L>") : string.Empty;
            Picture = hasTokens ? ExtractToken(data, "<P>") : string.Empty;
        }

        /// <summary>A short description alone stays plain text; anything more is written as tokens.</summary>
        public string EncodeData()
        {
            if (string.IsNullOrEmpty(Header) && string.IsNullOrEmpty(LongDesc) && string.IsNullOrEmpty(Picture))
                return ShortDesc ?? string.Empty;
            string[] values = { Header, ShortDesc, LongDesc, Picture };
            return string.Concat(tokens.Select((token, i) => string.IsNullOrEmpty(values[i]) ? string.Empty : token + values[i]));
        }

        public static bool HasTokens(string data)
        {
            return !string.IsNullOrEmpty(data) && tokens.Any(data.Contains);
        }

        /// <summary>The text after the token, up to the next token; empty when the token is absent.</summary>
        public static string ExtractToken(string data, string token)
        {
            int start = string.IsNullOrEmpty(data) ? -1 : data.IndexOf(token);
            if (start < 0)
                return string.Empty;
            start += token.Length;
            int end = tokens.Select(t => data.IndexOf(t, start)).Where(i => i >= 0).DefaultIfEmpty(data.Length).Min();
            return data.Substring(start, end - start);
        }

        /// <summary>The folder of the translator's tooltip images, beside its translation database; null without translator.</summary>
        public static string GetSTTImagesPath(int translatorId)
        {
            StringTranslatorCs translator = StringTranslatorCs.GetInstance(translatorId);
            if (translator == null)
                return null;
            string folder = Path.Combine(Path.GetDirectoryName(translator.GetDatabaseFullPath()), "Translator" + translatorId + "Images");
            Directory.CreateDirectory(folder);
            return folder;
        }

        private void Set(ref string field, string value, string name)
        {
            field = value ?? string.Empty;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
