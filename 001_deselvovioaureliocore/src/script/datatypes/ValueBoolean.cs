/*
 * Three-valued boolean stored as an int whose sign carries the meaning: positive is true, negative
 * false, zero unknown. The bool setters store the True or False constant, while setVal(int) keeps
 * any int, so magnitude survives but only the sign matters to isTrue, isFalse, ToString and
 * compare.
 */
using System;
using de.selvovio.aurelio.core.script;

namespace de.selvovio.aurelio.core.script.datatypes {
    /*
     * Boolean Value
     */
    public class ValueBoolean : ValueScalar {
        /// <summary>
        /// The constants are -100 and 100, but any negative or positive value counts the same; only
        /// Unknown needs an exact 0.
        /// </summary>
        public static readonly int False = -100;
        public const int True = 100;
        public const int Unknown = 0;

        private int val;

        public ValueBoolean(bool bValue) {
            setVal(bValue);
        }

        public ValueBoolean(int bValue) {
            setVal(bValue);
        }

        public ValueBoolean(int bValue, Location location) : base(location) {
            setVal(bValue);
        }

        public ValueBoolean(bool bValue, Location location) : base(location) {
            setVal(bValue);
        }

        override
        public bool isTrue() {
            return (val > 0);
        }

        public bool isFalse() {
            return (val < 0);
        }

        public bool isUnknown() {
            return (val == 0);
        }

        //
        // Getter
        //
        public int getVal() {
            return val;
        }

        //
        // Setter
        //
        public void setVal(bool b) {
            if (b) {
                val = ValueBoolean.True;
            } else {
                val = ValueBoolean.False;
            }
        }

        public void setVal(int i) {
            val = i;
        }

        //
        // Compare two values
        //
        override
        public int compare(Value v1, int relationType, Value v2) {
            // Returns -99 when either side is not a ValueBoolean, distinct from the -1 and 1
            // answers for a relation that fails or holds.
            if (!(v1 is ValueBoolean)) {
                return -99;
            }
            if (!(v2 is ValueBoolean)) {
                return -99;
            }
            ValueBoolean b1 = (ValueBoolean)v1;
            ValueBoolean b2 = (ValueBoolean)v2;
            int tv1 = b1.getVal();
            // Both sides are reduced to -1, 0 or 1 before comparing, giving the order false <
            // unknown < true; e.g. stored values 5 and 100 both become 1, so relation 1 holds.
            if (tv1 < 0) {
                tv1 = -1;
            }
            if (tv1 > 0) {
                tv1 = 1;
            }
            int tv2 = b2.getVal();
            if (tv2 < 0) {
                tv2 = -1;
            }
            if (tv2 > 0) {
                tv2 = 1;
            }

            bool ret = false;
            // Relation codes: 1 equal, 2 not equal, 3 at least, 4 at most, 5 less, 6 greater; any
            // other code leaves ret false and yields -1.
            switch (relationType) {
                case 1:
                    ret = (tv1 == tv2);
                    break;
                case 2:
                    ret = (tv1 != tv2);
                    break;
                case 3:
                    ret = (tv1 >= tv2);
                    break;
                case 4:
                    ret = (tv1 <= tv2);
                    break;
                case 6:
                    ret = (tv1 > tv2);
                    break;
                case 5:
                    ret = (tv1 < tv2);
                    break;
                default:
                    break;
            }
            if (!ret) {
                return -1; // relation does not hold
            }
            return 1; // relation holds
        }

        //
        // Convert to string
        //
        public override String ToString() {
            if (val > 0) {
                return "true";
            } else if (val < 0) {
                return "false";
            } else {
                return "unknown";
            }
        }

        /// <summary>
        /// Compares the exact stored int and requires the same runtime type, so ValueBoolean(5) and
        /// ValueBoolean(true) are not Equal even though compare finds them equal; GetHashCode
        /// returns the same int, matching this.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null || obj.GetType() != this.GetType()) {
                return false;
            }

            if (this.val != ((ValueBoolean)obj).val) {
                return false;
            }
            return true;
        }

        public override int GetHashCode() {
            return val;
        }

        public bool IsFalse {
            get {
                return isFalse();
            }
        }

        public override bool IsTrue {
            get {
                return isTrue();
            }
        }

        public bool IsUnknown {
            get {
                return isUnknown();
            }
        }

        /// <summary>
        /// Write-only: takes a bool and stores the True or False constant.
        /// </summary>
        public bool IsVal {
            set {
                setVal(value);
            }
        }

        public int Val {
            get {
                return getVal();
            }
            set {
                setVal(value);
            }
        }
    }
}
