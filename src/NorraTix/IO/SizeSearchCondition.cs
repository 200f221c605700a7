using System;

namespace NorraTix.IO
{
    /// <summary>
    /// Represents a size-based search condition.
    /// </summary>
    public class SizeSearchCondition : SearchCondition
    {
        private readonly long maxSize;
        private readonly long minSize;

        /// <summary>
        /// Initializes a new instance of the SizeSearchCondition class.
        /// </summary>
        /// <param name="minSize">The minimum file size.</param>
        /// <param name="maxSize">The maximum file size.</param>
        public SizeSearchCondition( long minSize, long maxSize )
            : base( SearchConditionFileTypes.File )
        {
            // Matches only files, via the base file type. There is no check that minSize is at
            // most maxSize; if minSize is larger, no file matches.
            this.minSize = minSize;
            this.maxSize = maxSize;
        }

        /// <summary> Specifies whether the specified remote file matches the search condition or not. </summary>
        /// <param name="file">The remote file.</param>
        /// <returns>true if the specified file matches the search condition; otherwise false.</returns>
        public override bool Matches( IFileInfo file )
        {
            if( file == null )
                throw new ArgumentNullException( "file" );

            // Both bounds are inclusive: with min 0 and max 1024, files of 0 and 1024 bytes both
            // match.
            return ( file.Length >= this.MinSize && file.Length <= this.MaxSize );
        }

        /// <summary>
        /// Gets the maximum file size.
        /// </summary>
        /// <value>The maximum file size.</value>
        public long MaxSize
        {
            get { return this.maxSize; }
        }

        /// <summary>
        /// Gets the minimum file size.
        /// </summary>
        /// <value>The minimum file size.</value>
        public long MinSize
        {
            get { return this.minSize; }
        }
    }
}
