using System;

namespace de.selvovio.aurelio.core.script {
    /*
     * Location within source file
     */
    public class Location {
        private string sourceName = "";
        private int startLine;
        private int startCol;
        private int endLine;
        private int endCol;

        public Location(String sourceName, int startLine, int startCol, int endLine, int endCol) {
            this.sourceName = sourceName;
            this.startLine = startLine;
            this.startCol = startCol;
            this.endLine = endLine;
            this.endCol = endCol;
        }

        /// <summary>
        /// Spans from the start of one location to the end of the other, and either may be null.
        /// The source name is taken from end whenever end is given, and from start only when end is
        /// null.
        /// </summary>
        public Location(Location start, Location end) {
            if(start != null)
            {
                this.sourceName = start.getSourceName();
                this.startLine = start.getStartLine();
                this.startCol = start.getStartCol();
            }
			else
			{
				this.startLine = 0;
				this.startCol = 0;
			}
			if(end != null)
			{
				this.sourceName = end.getSourceName();
				this.endLine = end.getEndLine();
				this.endCol = end.getEndCol();
			}
			else
			{
				this.endLine = 0;
				this.endCol = 0;
			}
        }

        public String getSourceName() {
            return sourceName;
        }

        public int getEndCol() {
            return endCol;
        }

        public int getEndLine() {
            return endLine;
        }

        public int getStartCol() {
            return startCol;
        }

        public int getStartLine() {
            return startLine;
        }

        override
        public String ToString() {
            System.String location = "";
            // if both start and end line + column are 0, then calling code
            // does not know about location
	        if( startLine != 0 && startCol != 0 ) {
		        // there is valid start info
		        // check if there is valid end info
		        if( endLine != 0 && endCol != 0 ) {
			        // there is valid end info
			        if( startLine != endLine) {
				        // start and end are on different lines
				        // print start info, startthru ending info "up to"
				        location += "line " + startLine;
				        location += ", column " + startCol;
				        location += " up to ";
				        location += "line " + endLine;
				        location += ", column " + endCol;
			        } else {
				        // start and end are on the same lines
				        // print start info and end column
				        location += "line " + startLine;
				        location += ", columns " + startCol;
				        location += "-" + endCol;
			        }
		        } else {
			        // there is no valid end info
			        // just print start info
			        location += "line " + startLine;
			        location += ", column " + startCol;
		        }
	        } else if( endLine != 0 && endCol != 0 ) {
                // there is no valid start info but valid end info
                // print end info
                location += "line " + endLine;
                location += ", column " + endCol;
	        }
	        return location;
        }

	    public int EndCol {
		    get {
			    return getEndCol();
		    }
    	}

        public int EndLine {
            get {
                return getEndLine();
            }
        }

        public string SourceName {
            get {
                return getSourceName();
            }
        }

        public int StartCol {
            get {
                return getStartCol();
            }
        }

        public int StartLine {
            get {
                return getStartLine();
            }
        }
    }
}
