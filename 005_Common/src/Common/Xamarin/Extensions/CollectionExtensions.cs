/*
 * Small conversions the mappings and view models use: a sequence into an ObservableCollection and
 * a stream read to the end as text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;

namespace Common.Xamarin.Extensions
{
    public static class CollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }

        /// <summary>
        /// Reads the stream from its current position to the end as UTF-8 text and disposes it.
        /// </summary>
        public static async Task<string> ReadAllTextAsync(this Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                return await reader.ReadToEndAsync();
            }
        }
    }
}
