using System;

namespace de.selvovio.aurelio.core.util
{
    /**
 * A pair of arbitrary objects as a generic type.
 *
 * @param <F> Type of the first object.
 * @param <S> Type of the second object.
 */

    public class Pair< F, S> {
        /** The first object. */
        private F first;
        /** The second object. */
        private S second;

        /**
         * Constructor.
         * 
         * @param first The first object.
         * @param second The second object.
         */
        public Pair( F first, S second) {
            this.first = first;
            this.second = second;
        }

        /**
         * Access to the first object.
         * 
         * @return The first object.
         */
        public F getFirst() {
            return first;
        }

        /**
         * Set the first object.
         * 
         * @param first The first object.
         */
        public void setFirst( F first) {
            // Replacing a value changes the hash code, so a pair stored as a key must not be
            // changed while stored.
            this.first = first;
        }

        /**
         * Access to the second object.
         * 
         * @return The second object.
         */
        public S getSecond() {
            return second;
        }

        /**
         * Set the second object.
         * 
         * @param second The second object.
         */
        public void setSecond( S second) {
            this.second = second;
        }

        public override bool Equals(Object obj)
        {
            if ((object)this == obj)
                return true;
            if (obj == null)
                return false;
            // The runtime types must match exactly, so a subclass instance never equals a plain
            // Pair.
            if ((object)GetType() != obj.GetType())
                return false;
            de.selvovio.aurelio.core.util.Pair<F, S> other = (de.selvovio.aurelio.core.util.Pair<F, S>)obj;
            // A null value equals only null; otherwise the value's own Equals decides.
            if (first == null)
            {
                if ((object)other.first != null)
                    return false;
            }
            else if (!first.Equals(other.first))
                return false;
            if (second == null)
            {
                if ((object)other.second != null)
                    return false;
            }
            else if (!second.Equals(other.second))
                return false;
            return true;
        }


        public override int GetHashCode()
        {
            // Uses the same fields as Equals, so equal pairs get the same hash code. Example:
            // value hashes 2 and 5 give 31 * (31 + 2) + 5 = 1028; two nulls give 961.
            return 31 * (31 + ((first == null) ? 0 : first.GetHashCode())) + ((second == null) ? 0 : second.GetHashCode());
        }
    }
}
