// Replacement of the ImageResizer library (not served by any registry): the settings string and the
// job that the modules call. Fits the image within width x height, aspect kept and never upscaled
// (mode=max), and writes it as JPEG, through System.Drawing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace ImageResizer {
    public class ResizeSettings {
        private readonly Dictionary<string, string> _values;

        /// <summary>Takes "key=value" pairs separated by ';' or '&amp;'.</summary>
        public ResizeSettings(string settings) {
            _values = settings.Split(';', '&').Select(p => p.Split('=')).Where(p => p.Length == 2)
                .ToDictionary(p => p[0].Trim().ToLowerInvariant(), p => p[1].Trim());
        }

        public int Width { get { return Number("width"); } }
        public int Height { get { return Number("height"); } }

        private int Number(string key) {
            string value;
            return _values.TryGetValue(key, out value) ? int.Parse(value) : 0;
        }
    }

    public class ImageJob {
        private readonly Stream _source;
        private readonly Stream _dest;
        private readonly ResizeSettings _settings;

        public ImageJob(Stream source, Stream dest, ResizeSettings settings) {
            _source = source;
            _dest = dest;
            _settings = settings;
        }

        public void Build() {
            using (var image = Image.FromStream(_source)) {
                var scale = 1.0;
                if (_settings.Width > 0) scale = Math.Min(scale, (double)_settings.Width / image.Width);
                if (_settings.Height > 0) scale = Math.Min(scale, (double)_settings.Height / image.Height);
                var width = Math.Max(1, (int)Math.Round(image.Width * scale));
                var height = Math.Max(1, (int)Math.Round(image.Height * scale));
                using (var resized = new Bitmap(width, height)) {
                    using (var graphics = Graphics.FromImage(resized)) graphics.DrawImage(image, 0, 0, width, height);
                    resized.Save(_dest, ImageFormat.Jpeg);
                }
            }
        }
    }
}
