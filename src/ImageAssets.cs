/*
 * Turns an address string into a WPF image. Addresses that are not HTTP give the default picture
 * at once. HTTP addresses are downloaded on a thread-pool thread with the caller's user agent, and
 * a failed download or decode also gives the default picture. ImageRequest carries the user agent,
 * address and token into that background delegate. LoadDefaultImageAsync hands back the shared
 * default picture through a delegate kept in a static field.
 */
using libmpv.Extensions;
using libmpv.HttpWeb;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

internal static partial class ImageAssets
{
    public static readonly ImageSource DefaultImage = new BitmapImage(new Uri(StringDecoder.DecodeString(-1409456300), UriKind.Absolute));
    public static readonly ImageSource FallbackImage = new BitmapImage(new Uri(StringDecoder.DecodeString(-1409456280), UriKind.Absolute));

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static async Task<ImageSource> LoadImageAsync(this string imageUri, string userAgent, CancellationToken cancellationToken)
    {
        var request = new ImageRequest
        {
            UserAgent = userAgent,
            Url = imageUri,
            Cancellation = cancellationToken
        };

        // Addresses that IsHttp rejects return the default picture without starting a task.
        if (!request.Url.IsHttp())
            return DefaultImage;

        // The token only keeps the work from starting if it is already cancelled; LoadImage itself
        // never reads Cancellation.
        return await Task.Run(new Func<ImageSource>(request.LoadImage), request.Cancellation);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static async Task<ImageSource> LoadDefaultImageAsync(CancellationToken cancellationToken)
    {
        // The ?? assignment creates the delegate on the first call and reuses the stored one on
        // later calls.
        return await Task.Run(ImageCache.cachedLoader ?? (ImageCache.cachedLoader = ImageCache.Instance.CreateDefaultImage), cancellationToken);
    }

    private sealed partial class ImageCache
    {
        public static Func<ImageSource> cachedLoader;
        public static readonly ImageCache Instance = new ImageCache();

        public ImageSource CreateDefaultImage()
        {
            return DefaultImage;
        }
    }

    private sealed partial class ImageRequest
    {
        public string UserAgent;
        public string Url;
        public CancellationToken Cancellation;

        /// <summary>
        /// Downloads the picture, sending UserAgent as the user agent; a failed download or an
        /// unreadable picture gives the default picture.
        /// </summary>
        public ImageSource LoadImage()
        {
            try
            {
                using (var client = new HttpWebClient { UserAgent = UserAgent })
                using (var stream = client.GetStream(Url))
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad reads the whole stream during EndInit, so the picture stays usable
                    // after the using blocks dispose the stream and client.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                    // Freezing makes the picture read-only, so the UI thread can use it even
                    // though a pool thread created it.
                    image.Freeze();
                    return image;
                }
            }
            catch (Exception)
            {
                return DefaultImage;
            }
        }
    }
}
