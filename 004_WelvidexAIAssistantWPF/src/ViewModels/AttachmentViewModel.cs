/*
 * Backs one attachment entry in the chat UI: its file name, a translated remove tooltip and, for
 * images, two lazily decoded bitmaps. Replacing AttachedFile drops both cached bitmaps and raises
 * change notices for the dependent properties. Bindings then re-read them, and the next get
 * decodes the new data.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows.Media.Imaging;
using Welvidex.AIAssistant.Core.Services;
using Welvidex.AIAssistant.Core.Models;
using Welvidex.AIAssistant.Translations;

namespace Welvidex.AIAssistant.WPF.ViewModels
{
    public class AttachmentViewModel: INotifyPropertyChanged
    {
        private string _fileName = string.Empty;
        private AttachedFile _attachedFile = new AttachedFile();
        private BitmapImage? _imagePreview;
        private BitmapImage? _imageFull;

        public string FileName
        {
            get => _fileName;
            set { _fileName = value; OnPropertyChanged(); }
        }

        public string RemoveAttachmentTooltip
        {
            get
            {
                // Looked up on every read, so the text follows the current translation.
                TranslationCatalog.GetTranslation("Core", "removeAttachmentTooltip", (long)TranslatorId.eUpdaterCore, out string translation);
                return translation;
            }
        }

        public AttachedFile AttachedFile
        {
            get => _attachedFile;
            set
            {
                _attachedFile = value;
                _imagePreview = null;
                _imageFull = null;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsImage));
                OnPropertyChanged(nameof(ImagePreview));
                OnPropertyChanged(nameof(ImageFull));
            }
        }

        public bool IsImage => _attachedFile?.IsImage == true;

        public BitmapImage? ImagePreview => GetOrCreateBitmap(ref _imagePreview, 80);

        public BitmapImage? ImageFull => GetOrCreateBitmap(ref _imageFull, 300);

        /// <summary>
        /// Decodes the attachment bytes once per cache slot and stores the result through the ref;
        /// non-images and empty data give null. A failed decode also gives null and is not cached,
        /// so each later get tries again.
        /// </summary>
        private BitmapImage? GetOrCreateBitmap(ref BitmapImage? cache, int decodePixelHeight)
        {
            if (!IsImage || _attachedFile?.Data == null || _attachedFile.Data.Length == 0)
                return null;
            if (cache != null)
                return cache;
            try
            {
                var bmp = new BitmapImage();
                using var stream = new MemoryStream(_attachedFile.Data);
                bmp.BeginInit();
                bmp.StreamSource = stream;
                // Only the height is set, so the width scales with the image; 80 serves the
                // preview and 300 the full view.
                bmp.DecodePixelHeight = decodePixelHeight;
                // OnLoad reads the whole stream during EndInit, which is needed because the using
                // disposes the stream when the method returns.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.EndInit();
                // Freezing makes the bitmap read-only and usable from other threads.
                bmp.Freeze();
                cache = bmp;
                return cache;
            }
            catch
            {
                return null;
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
