using System;

/// <summary>
/// Matches '*' and '?' without Regex by greedy scanning with one backtrack point. '?' matches
/// exactly one character; '*' matches any run, including an empty one.
/// </summary>
internal static class WildcardMatcher
{
	private static readonly Char[] WildCards = new Char[] { '*', '?' };

	public static bool Matches( string wildcardPattern, string path )
	{
		return Matches( wildcardPattern, path, false );
	}

	public static bool Matches( string wildcardPattern, string path, bool ignoreCase )
	{
		// A null pattern and "*.*" match every name, including names without a dot.
		if( wildcardPattern == null || wildcardPattern == "*.*" )
			return true;

		// No wildcards in the pattern; directly compare if filename and pattern match
		if (wildcardPattern.IndexOfAny(WildCards) == -1)
			return String.Compare( path, wildcardPattern, ignoreCase ) == 0;

		// When case is ignored, both strings are lowercased with the current culture. The
		// no-wildcard branch above uses String.Compare instead.
		if( ignoreCase )
		{
			wildcardPattern = wildcardPattern.ToLower();
			path = path.ToLower();
		}

		int pathIndex = 0, wildcardIndex = 0;					// Just set to start of each string

		// Check everything until wildcard is reached in pattern
		for( ; pathIndex < path.Length
				&& wildcardIndex < wildcardPattern.Length && wildcardPattern[wildcardIndex] != '*';
				pathIndex++, wildcardIndex++ )
		{
			if( wildcardPattern[wildcardIndex] != path[pathIndex]
					&& wildcardPattern[wildcardIndex] != '?' )
				return false;
		}

		// If pattern is at end check if filename at end too
		if( wildcardIndex == wildcardPattern.Length )
			return (path.Length == wildcardPattern.Length);

		// backtrackPoint is the pattern index just after the latest '*'. asteriskIndex is the next
		// path position to retry from, so each mismatch lets that '*' absorb one more character.
		// Example: "a*c" against "abbc" retries at "bc", then "c", and matches.
		int asteriskIndex = 0, backtrackPoint = 0;

		while( pathIndex < path.Length )
		{
			// Upon encountering '*' in pattern store next index in
			// both filename and pattern in case false (return to point or try by matching '*' to zero chars)
			if(wildcardIndex < wildcardPattern.Length 
                    && wildcardPattern[wildcardIndex] == '*')
			{
				if( wildcardIndex++ >= wildcardPattern.Length )
					return true;

				backtrackPoint = wildcardIndex;		// Point in pattern after '*'
				asteriskIndex = pathIndex + 1;			// Point in filename to return to
			}
			else if( wildcardIndex >= wildcardPattern.Length ||
				( wildcardPattern[wildcardIndex] != path[pathIndex]
						&& wildcardPattern[wildcardIndex] != '?') )
			{
				wildcardIndex = backtrackPoint;		// wildcardIndex = index after last '*'
				pathIndex = asteriskIndex++;			// Point to next char in filename
			}
			else	// No wildcards and chars are same
			{
				wildcardIndex++;
				pathIndex++;
			}
		}

		// Check if pattern ends with asterisks (for example: Commandlinexxx* which would otherwise fail)
		for( ; wildcardIndex < wildcardPattern.Length && wildcardPattern[wildcardIndex] == '*';
				wildcardIndex++)
		{ }

		// Return true if pattern consumed, otherwise false
		return wildcardIndex >= wildcardPattern.Length;				// End of pattern name
	}
}
