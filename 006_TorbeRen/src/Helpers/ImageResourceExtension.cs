using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorbeRen.Helpers
{
    /// <summary>
    /// XAML markup extension for an image embedded in this assembly, named by its resource id,
    /// e.g. {helper:ImageResource Source=TorbeRen.Images.TPLogo.png}.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }
            return ImageSource.FromResource(Source, typeof(ImageResourceExtension).Assembly);
        }
    }
}
