using System;
using System.Collections;
using System.Collections.Generic;

namespace NorraTix.IO
{
    /// <summary>
    /// The items of a directory listing, enumerable as IFileInfo.
    /// </summary>
    public class FileInfoCollection : IFileInfoCollection, IEnumerable<IFileInfo>
    {
        private readonly ArrayList items = new ArrayList();
        /// <summary>
        /// Counts every listed item, also those the search condition left out.
        /// </summary>
        internal int unfilteredCount;

        internal void Add( IFileInfo item )
        {
            this.items.Add( item );
        }

        /// <summary> Gets the number of items listed before the search condition filtered them. </summary>
        public int UnfilteredCount
        {
            get { return this.unfilteredCount; }
        }

        /// <summary> Gets the number of items in the collection. </summary>
        public int Count
        {
            get { return this.items.Count; }
        }

        /// <summary> Gets whether access to the collection is synchronized; it is not. </summary>
        public bool IsSynchronized
        {
            get { return false; }
        }

        /// <summary> Gets an object to lock access to the collection with. </summary>
        public object SyncRoot
        {
            get { return this.items.SyncRoot; }
        }

        /// <summary> Copies the items to an array, starting at the given index. </summary>
        public void CopyTo( Array array, int index )
        {
            this.items.CopyTo( array, index );
        }

        /// <summary> Returns an enumerator over the items. </summary>
        public IEnumerator<IFileInfo> GetEnumerator()
        {
            return EnumeratorAdapter.ToGenericEnumerator<IFileInfo>( this.items.GetEnumerator() );
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }
    }
}
