/*
 * Provides a plain List subclass for layer contents and a grow-only collection stored in pages of
 * 4096 items, which Add fills in order and Pages reads back trimmed.
 */
using System.Collections.Generic;

namespace Gsi.Framework.Shapes
{
    /// <summary>The list type used for layer contents and selections.</summary>
    public class PagedList<T> : List<T>
    {
        public PagedList()
        {
        }

        public PagedList(IEnumerable<T> collection)
            : base(collection)
        {
        }
    }

    /// <summary>A grow-only collection stored in fixed-size pages; <see cref="Pages"/> returns exactly filled arrays.</summary>
    public class PagedGrowOnlyCollection<T>
    {
        private const int PageSize = 4096;
        private readonly List<T[]> pages = new List<T[]>();

        public int Count { get; private set; }

        public IEnumerable<T[]> Pages
        {
            get
            {
                for (int i = 0; i < pages.Count; i++)
                {
                    // Number of items in page i. Example: Count = 5000 gives 4096 for page 0,
                    // returned as is, and 904 for page 1, returned as a copy.
                    int used = System.Math.Min(PageSize, Count - i * PageSize);
                    if (used == PageSize)
                    {
                        yield return pages[i];
                    }
                    else if (used > 0)
                    {
                        var last = new T[used];
                        System.Array.Copy(pages[i], last, used);
                        yield return last;
                    }
                }
            }
        }

        public void Add(T item)
        {
            // Full when Count equals the allocated capacity. Example: at Count = 4096 a second
            // page is added and the item goes to page 1, slot 0.
            if (Count == pages.Count * PageSize)
            {
                pages.Add(new T[PageSize]);
            }
            pages[Count / PageSize][Count % PageSize] = item;
            Count++;
        }

        public void Clear()
        {
            pages.Clear();
            Count = 0;
        }
    }
}
