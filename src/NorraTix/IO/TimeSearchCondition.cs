using System;

namespace NorraTix.IO
{
	/// <summary>
	/// Represents a date and time range condition.
	/// </summary>
	public class TimeSearchCondition : SearchCondition
	{
		private readonly SearchConditionFileTimeTypes fileTimeTypes;
		private readonly DateTime fromTime;
		private readonly DateTime toTime;

		/// <summary>
		/// Initializes a new instance of the TimeSearchCondition class.
		/// </summary>
		/// <param name="from">The starting date and time.</param>
		/// <param name="to">The end date and time.</param>
		public TimeSearchCondition( DateTime from, DateTime to )
			: this( from, to, SearchConditionFileTimeTypes.LastWrite, SearchConditionFileTypes.Any )
		{
		}

		/// <summary>
		/// Initializes a new instance of the TimeSearchCondition class.
		/// </summary>
		/// <param name="from">The starting date and time.</param>
		/// <param name="to">The end date and time.</param>
		/// <param name="applicableDateTimes">The value that  specifies which file time(s) must fall in the specified time range.</param>
		public TimeSearchCondition( DateTime from, DateTime to, SearchConditionFileTimeTypes applicableDateTimes )
			: this( from, to, applicableDateTimes, SearchConditionFileTypes.Any )
		{
		}

		/// <summary>
		/// Initializes a new instance of the TimeSearchCondition class.
		/// </summary>
		/// <param name="from">The starting date and time.</param>
		/// <param name="to">The end date and time.</param>
		/// <param name="fileTypes">The types of file the current search condition applies to.</param>
		public TimeSearchCondition( DateTime from, DateTime to, SearchConditionFileTypes fileTypes )
			: this( from, to, SearchConditionFileTimeTypes.LastWrite, fileTypes )
		{
		}

		/// <summary>
		/// Initializes a new instance of the TimeSearchCondition class.
		/// </summary>
		/// <param name="from">The starting date and time.</param>
		/// <param name="to">The end date and time.</param>
		/// <param name="applicableDateTimes">The value that  specifies which file time(s) must fall in the specified time range.</param>
		/// <param name="fileTypes">The types of file the current search condition applies to.</param>
		public TimeSearchCondition( DateTime from, DateTime to, SearchConditionFileTimeTypes applicableDateTimes, SearchConditionFileTypes fileTypes )
			: base( fileTypes )
		{
			// There is no check that from is earlier than to. If from is later, no file matches
			// whenever at least one time type is selected.
			this.fromTime = from;
			this.toTime = to;
			this.fileTimeTypes = applicableDateTimes;
		}

		/// <summary> Specifies whether the specified remote file matches the search condition or not. </summary>
		/// <param name="file">The remote file.</param>
		/// <returns>true if the specified file matches the search condition; otherwise false.</returns>
		public override bool Matches( IFileInfo file )
		{
			if( file == null )
				throw new ArgumentNullException( "file" );

			// Every selected time must fall inside the range, and a single failure rejects the
			// file. Both ends are inclusive: a time equal to From or To matches, and one tick
			// later than To does not. DateTime.Compare compares ticks only, so a UTC value and a
			// local value are not converted before comparing.
			if( ( this.SearchConditionFileTimeTypes & SearchConditionFileTimeTypes.Creation ) != 0 )
			{
				if( DateTime.Compare( file.CreationTime, this.fromTime ) < 0 || DateTime.Compare( file.CreationTime, this.toTime ) > 0 )
					return false;
			}

			if( ( this.SearchConditionFileTimeTypes & SearchConditionFileTimeTypes.LastAccess ) != 0 )
			{
				if( DateTime.Compare( file.LastAccessTime, this.fromTime ) < 0 || DateTime.Compare( file.LastAccessTime, this.toTime ) > 0 )
					return false;
			}

			if( ( this.SearchConditionFileTimeTypes & SearchConditionFileTimeTypes.LastWrite ) != 0 )
			{
				if( DateTime.Compare( file.LastWriteTime, this.fromTime ) < 0 || DateTime.Compare( file.LastWriteTime, this.toTime ) > 0 )
					return false;
			}

			// Also reached when no time-type bit is set, so a condition built with a zero
			// SearchConditionFileTimeTypes matches every file.
			return true;
		}

		/// <summary> Gets a value that determines, whether the file creation time, last write time, last access time, or their combination falls within the specified range.</summary>
		/// <value>Bitwise combination value of SearchConditionFileTimeTypes.</value>
		public SearchConditionFileTimeTypes SearchConditionFileTimeTypes
		{
			get { return this.fileTimeTypes; }
		}

		/// <summary>
		/// Gets the end date and time.
		/// </summary>
		/// <value>The end date and time.</value>
		public DateTime To
		{
			get { return this.toTime; }
		}

		/// <summary>
		/// Gets the starting date and time.
		/// </summary>
		/// <value>The starting date and time.</value>
		public DateTime From
		{
			get { return this.fromTime; }
		}
	}
}
