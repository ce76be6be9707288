using System;
namespace de.selvovio.aurelio.core.connectivity.highlevel.freeform
{
    /// <summary>
    /// A view of theString from start to end, both inclusive; start greater than end means empty,
    /// so "abc" spans 0..2.
    /// </summary>
    public class SubString
    {
        /// <summary>
        /// The string on which this substring works.
        /// </summary>
        public string theString;

        /// <summary>
        /// The start index or the first index within the string buffer on
        ///  which this substring works (inclusive). The whole string buffer
        ///  is spanned by default. <p>
        /// This value may be <em>larger</em> than the end index
        ///  to indicate that the substring is empty. </p>
        /// </summary>
        private int start;

        /// <summary>
        /// The end index or the last index within the string buffer on
        ///  which this substring works (inclusive). The whole string buffer
        ///  is spanned by default. <p>
        /// This value may be <em>smaller</em> than the start index
        ///  to indicate that the substring is empty. </p>
        /// </summary>
        private int end;

        public SubString(String sb, int s, int e)
        {
            theString = sb;
            start = s;
            end = e;
        }

        // Creates substring that spans the whole string.
        public SubString(String s)
        {
            theString = s;
            start = 0;
            // A null string throws here; an empty string gives 0..-1, which is empty.
            end = s.Length - 1;
        }

        public SubString(SubString buffer)
        {
            this.theString = buffer.theString;
            this.start = buffer.start;
            this.end = buffer.end;
        }

        /// <summary>
        /// Returns the string of the spanned substring of the internal
        ///  string buffer. Returns an empty string if the substring is empty.
        /// </summary>
        public String getString()
        {
            if (theString == null)
            {
                return "";
            }
            // start == end + 1 also yields "" through Substring with length 0; larger gaps would
            // make the length negative.
            if (start > end + 1)
            {
                return "";
            }
            return theString.Substring(start, -start + end + 1);
            
        }

        public int getStart()
        {
            return start;
        }

        public void setStart(int start)
        {
            this.start = start;
        }

        public int getEnd()
        {
            return end;
        }

        public void setEnd(int end)
        {
            this.end = end;
        }

        public int indexOf(String delimiter)
        {
            // Searches from start to the end of the whole string, then rejects a match that runs
            // past end; with end 4, a two-character match at index 4 gives -1.
            int i = theString.IndexOf(delimiter, start);
            if (i + delimiter.Length - 1 > end)
            {
                //out of bounds
                i = -1;
            }
            return i;
        }

        public int getLength()
        {
			if (start > end)
			{
				return 0;
			}
			return end - start + 1;
        }

        public bool isEmpty()
        {
			return start > end;
        }

		public int End
		{
			get { return getEnd();}
			set { setEnd(value);}
		}

		public bool IsEmpty
		{
			get { return isEmpty();}
		}

		public int Length
		{
			get { return getLength();}
		}

		public int Start
		{
			get { return getStart();}
			set { setStart(value);}
		}

		public string String
		{
			get { return getString();}
		}
    }

}
