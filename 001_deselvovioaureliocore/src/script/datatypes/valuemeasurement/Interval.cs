/*
 * Created on 20.10.2006
 */
using System;
using System.Text;

namespace de.selvovio.aurelio.core.script.datatypes.valuemeasurement
{
    /// <summary>
    /// Holds a range of doubles where each end can be included or excluded, and computes sums,
    /// differences, products and quotients of such ranges as new intervals. The operations read
    /// both operands' bounds but never write to them, and divide can return this instance itself.
    /// </summary>
    public class Interval
    {
        /// <summary>
        /// These are the two end points. Nothing here checks that low is not above high, but the
        /// sign-case logic in multiply, divide and compare assumes that order.
        /// </summary>
        private IntervalBound low, high;

        /// <summary>
        /// Default construktor
        /// </summary>
        /// <param name="lowIncluded"></param>
        /// <param name="low"></param>
        /// <param name="high"></param>
        /// <param name="highIncluded"></param>
        public Interval(bool lowIncluded, double low, double high, bool highIncluded)
        {
            // IntervalBound forces an infinite end to be included, so Interval(false, -inf, 5,
            // false) keeps its upper end open and its lower end closed.
            this.low = new IntervalBound(low, lowIncluded);
            this.high = new IntervalBound(high, highIncluded);
        }

        /// <summary>
        /// Interval construktor with infinity values
        /// </summary>
        /// <param name="low"></param>
        /// <param name="high"></param>
        private Interval(IntervalBound low, IntervalBound high)
        {
            // Results of multiply and divide are built here. A null bound means no limit on that
            // side and becomes an included infinity; divide depends on this when the divisor
            // straddles zero and no branch sets either bound.
            this.low = low;
            if (this.low == null) this.low = new IntervalBound(Double.NegativeInfinity, true);
            this.high = high;
            if (this.high == null) this.high = new IntervalBound(Double.PositiveInfinity, true);
        }

        public Interval add(Interval interval)
        {
            // Lower ends add to form the new lower end, and upper ends add to form the new upper
            // end. A sum end is included only when both source ends are, e.g. [1,2] + ]3,4] =
            // ]4,6].
            Interval result = new Interval(low.add(interval.low), high.add(interval.high));
            return result;
        }

        public Interval subtract(Interval interval)
        {
            // The smallest difference uses the other interval's largest value, and the largest
            // difference uses its smallest, e.g. [5,7] - [1,2] = [3,6].
            Interval result = new Interval(low.subtract(interval.high), high.subtract(interval.low));
            return result;
        }

        public Interval multiply(Interval interval)
        {
            IntervalBound newLower = null;
            IntervalBound newUpper = null;

            // Each operand falls into one of three sign cases: at or above zero, straddling zero,
            // or at or below zero. Each of the nine pairings fixes which two end products are the
            // extremes, and a lower end of exactly 0 lands in this first case.
            if (low.val >= 0)
            { // +[
                if (interval.low.val >= 0)
                {
                    newLower = low.multiply(interval.low);
                    newUpper = high.multiply(interval.high);
                }
                else if ((interval.low.val < 0) && (interval.high.val > 0))
                {
                    newLower = high.multiply(interval.low);
                    newUpper = high.multiply(interval.high);
                }
                else if (interval.high.val <= 0)
                {
                    newLower = high.multiply(interval.low);
                    newUpper = low.multiply(interval.high);
                }
            }
            else if ((low.val < 0) && (high.val > 0))
            { // +-
                if (interval.low.val >= 0)
                {
                    newLower = low.multiply(interval.high);
                    newUpper = high.multiply(interval.high);
                }
                else if ((interval.low.val < 0) && (interval.high.val > 0))
                {
                    // When both intervals straddle zero, either cross product can be the minimum.
                    // For [-1,2]*[-3,4], -1*4=-4 and 2*-3=-6, so the lower end is -6. On a tie,
                    // the second candidate and its inclusion flag are kept.
                    IntervalBound test1 = low.multiply(interval.high);
                    IntervalBound test2 = high.multiply(interval.low);

                    if (test1.val < test2.val)
                    {
                        newLower = test1;
                    }
                    else
                    {
                        newLower = test2;
                    }

                    // The maximum is the larger of the two same-sign products. For [-1,2]*[-3,4]
                    // these are 3 and 8, giving [-6,8].
                    test1 = low.multiply(interval.low);
                    test2 = high.multiply(interval.high);
                    if (test1.val > test2.val)
                    {
                        newUpper = test1;
                    }
                    else
                    {
                        newUpper = test2;
                    }
                }
                else if (interval.high.val <= 0)
                {
                    newLower = high.multiply(interval.low);
                    newUpper = low.multiply(interval.low);
                }
            }
            else if (high.val <= 0)
            { // -]
                if (interval.low.val >= 0)
                {
                    newLower = low.multiply(interval.high);
                    newUpper = high.multiply(interval.low);
                }
                else if ((interval.low.val < 0) && (interval.high.val > 0))
                {
                    newLower = low.multiply(interval.high);
                    newUpper = low.multiply(interval.low);
                }
                else if (interval.high.val <= 0)
                {
                    newLower = high.multiply(interval.high);
                    newUpper = low.multiply(interval.low);
                }
            }

            Interval result = new Interval(newLower, newUpper);

            return result;
        }

        public Interval divide(Interval interval)
        {
            IntervalBound lowerBound = null;
            IntervalBound upperBound = null;

            // Division durch 0 entspricht direkt lauren Exception
            if (interval.low.val == 0.0 && interval.high.val == 0.0)
            {
                // The throw happens whatever the inclusion flags are, so a divisor of ]0,0[ also
                // raises ArithmeticException.
                throw new ArithmeticException("division by zero");
            }

            // x / [0;0]
            if (low.val == 0.0 && high.val == 0.0 && low.included &&
            high.included)
            {
                // A closed [0,0] dividend is returned as this same instance, not a copy, for any
                // divisor that passed the check above.
                return this;
            }

            // A divisor with lower end 0 is turned into the reciprocal range [1/b,+inf] and
            // multiplied instead, so the 0 end maps to the infinite side. E.g. [2,4] / [0,2]
            // multiplies by [0.5,+inf] and gives [1,+inf].
            if (interval.low.val == 0.0)
            {
                Interval tmp = new Interval(interval.high.included, 1 / interval.high.val,
                double.PositiveInfinity, true);
                return this.multiply(tmp);
            }
            else if (interval.high.val == 0.0)
            {
                // This mirrors the previous case for an upper end of 0: [a,0] becomes [-inf,1/a].
                // E.g. [2,4] / [-2,0] multiplies by [-inf,-0.5] and gives [-inf,-1].
                Interval tmp = new Interval(true, double.NegativeInfinity,
                1 / interval.low.val, interval.low.included);
                return this.multiply(tmp);
            }

            // From here the divisor lies strictly above or strictly below zero when its ends are
            // in order, and each dividend sign case picks the two bounding quotients. E.g. [1,2] /
            // [-4,-2] gives 2/-2=-1 and 1/-4=-0.25, so [-1,-0.25]. A divisor straddling zero, like
            // [-1,1], matches no branch and yields [-inf,+inf].
            if (low.val >= 0)
            {
                if (interval.low.val > 0)
                {
                    lowerBound = low.divide(interval.high);
                    upperBound = high.divide(interval.low);
                }
                else if (interval.high.val < 0)
                {
                    lowerBound = high.divide(interval.high);
                    upperBound = low.divide(interval.low);
                }
            }
            else if ((low.val < 0) && (high.val > 0))
            {
                if (interval.low.val > 0)
                {
                    lowerBound = low.divide(interval.low);
                    upperBound = high.divide(interval.low);
                }
                else if (interval.high.val < 0)
                {
                    lowerBound = high.divide(interval.high);
                    upperBound = low.divide(interval.high);
                }
            }
            else if (high.val <= 0)
            {
                if (interval.low.val > 0)
                {
                    lowerBound = low.divide(interval.low);
                    upperBound = high.divide(interval.high);
                }
                else if (interval.high.val < 0)
                {
                    lowerBound = high.divide(interval.low);
                    upperBound = low.divide(interval.high);
                }
            }

            Interval result = new Interval(lowerBound, upperBound);
            return result;
        }

        public override String ToString()
        {
            // Uses reversed-bracket notation, where ']' opening or '[' closing marks an excluded
            // end, e.g. ]1,2] excludes 1. Numbers go through StringBuilder.Append(double), so they
            // follow the current culture's number format.
            StringBuilder str = new StringBuilder();

            if (low.included)
                str.Append('[');
            else
                str.Append(']');

            str.Append(low.val);

            str.Append(',');

            str.Append(high.val);

            if (high.included)
                str.Append(']');
            else
                str.Append('[');

            return str.ToString();
        }

        public override bool Equals(Object obj)
        {
            // Two intervals are equal when both end values and both inclusion flags match. Because
            // infinite ends are always stored as included, Interval(false,-inf,1,true) equals
            // Interval(true,-inf,1,true).
            if (obj == null || !(obj is Interval))
                return false;
            Interval arg = (Interval)obj;
            return high.included == arg.high.included && low.included == arg.low.included && high.val == arg.high.val && low.val == arg.low.val;
        }

        public override int GetHashCode()
        {
            // Sums the hashes of the same four fields that Equals compares, so equal intervals
            // hash alike; swapping the two end values gives the same sum.
            int x = (int)this.low.val.GetHashCode() + (int)this.high.val.GetHashCode() + this.low.included.GetHashCode() + this.high.included.GetHashCode();
            return x;
        }

        /// <summary>
        /// rt is a FunctionRelation code: 1 ==, 2 !=, 3 >=, 4 <=, 5 <, 6 >. Returns 1 when the
        /// relation holds, -1 when it does not, and 0 when overlapping ranges leave it undecided.
        /// </summary>
        public static int compare(Interval a, int rt, Interval b)
        {
            int relationType = rt;

            // Each case first tests whether the relation surely holds or surely fails, and
            // otherwise break leads to 0; an rt outside 1 to 6 also gives 0. For == and != with
            // ends in order, a.low == b.high and a.high == b.low hold only when both are the same
            // single value, e.g. [3,3] and [3,3], and inclusion is not checked.
            switch (relationType)
            {
                // |
                // 	 |
                // a == b
                case 1:
                    // touching is not accepted
                    if (a.low.val == b.high.val && a.high.val == b.low.val)
                        return 1;
                    // not overlapping
                    if (!a.overlaps(b))
                        return (-1);
                    break;
                // 	 |
                // |
                // a != b
                case 2:
                    // touching is not accepted
                    if (a.low.val == b.high.val && a.high.val == b.low.val)
                        return -1;
                    // not overlapping
                    if (!a.overlaps(b))
                        return (1);
                    break;
                //  |
                // 	  |
                // a >= b
                case 3:
                    // a >= b is certain once a's lowest value reaches b's highest, with inclusion
                    // ignored. It surely fails when a lies wholly below b, where a shared end
                    // counts as below if either side excludes it, e.g. a=[1,2[ and b=[2,3] gives
                    // -1.
                    if (a.low.val >= b.high.val)
                        return 1;
                    // not overlapping
                    if ((a.high.val < b.low.val) || (a.high.val == b.low.val && (!a.high.included || !b.low.included)))
                        return -1;
                    break;
                // 	  |
                //  |
                // a <= b
                case 4:
                    if (a.high.val <= b.low.val)
                        return 1;
                    // not overlapping
                    if ((a.low.val > b.high.val) || (a.low.val == b.high.val && (!a.low.included || !b.high.included)))
                        return -1;
                    break;
                // 	  |
                //  |
                // a < b
                case 5:
                    // not overlapping
                    if ((a.high.val < b.low.val) || (a.high.val == b.low.val && (!a.high.included || !b.low.included)))
                        return 1;
                    else if (a.low.val >= b.high.val)
                        return -1;
                    // Reaching here leaves a < b undecided. E.g. a=[1,2] and b=[2,3] share the
                    // included 2, so neither test fires and 0 results, while b=]2,3] makes the
                    // first test return 1.
                    break;
                // 	  |
                //		|
                // a > b
                case 6:
                    // not overlapping
                    if ((a.low.val > b.high.val) || (a.low.val == b.high.val && (!a.low.included || !b.high.included)))
                        return 1;
                    else if (a.high.val <= b.low.val)
                        return -1;
                    break;
            }
            return 0;
        }

        private bool overlaps(Interval interval)
        {
            // The ranges are disjoint when one lies wholly above the other, and a shared end
            // counts as overlap only if both sides include it. So [1,2] and [2,3] overlap, but
            // [1,2] and ]2,3] do not.
            if ((high.val < interval.low.val) || (high.val == interval.low.val && (!high.included || !interval.low.included)))
                return false;
            if ((interval.high.val < low.val) || (interval.high.val == low.val && (!low.included || !interval.high.included)))
                return false;
            return true;
        }

        public double High
        {
            get { return getHigh(); }
        }
        public bool IsHighIncluded
        {
            get { return isHighIncluded(); }
        }
        public bool IsLowIncluded
        {
            get { return isLowIncluded(); }
        }
        public double Low
        {
            get { return getLow(); }
        }

        public double getLow()
        {
            return (low.val);
        }

        public double getHigh()
        {
            return (high.val);
        }

        public bool isLowIncluded()
        {
            return (low.included);
        }
        public bool isHighIncluded()
        {
            return (high.included);
        }

        #region Nested Classes
        /// <summary>
        /// Represents one end point of an interval: its value and whether that value belongs to the
        /// interval. Each operation creates new instances and does not change them afterwards.
        /// </summary>
        private class IntervalBound
        {
            public double val;
            public bool included;

            public IntervalBound(double val, bool included)
            {
                this.val = val;
                // Infinite ends are always stored as included, whatever the caller passed, and
                // Equals and ToString see them that way.
                this.included = included || val == double.NegativeInfinity || val == double.PositiveInfinity;
            }

            public IntervalBound add(IntervalBound intervalBound)
            {
                // A sum end is reached only if both source ends are reached, hence the AND of the
                // flags, e.g. 2 included plus 3 excluded gives 5 excluded.
                return new IntervalBound(this.val + intervalBound.val, this.included && intervalBound.included);
            }

            public IntervalBound subtract(IntervalBound intervalBound)
            {
                return new IntervalBound(this.val - intervalBound.val, this.included && intervalBound.included);
            }

            public IntervalBound divide(IntervalBound intervalBound)
            {
                // Interval.divide sends divisors with a zero end through multiply instead, so its
                // sign-case calls only pass nonzero divisor ends here.
                if (intervalBound.val == 0.0) throw new ArithmeticException("division by zero");
                // A zero dividend gives 0 whatever the divisor, so only this end's inclusion
                // carries over.
                if (val == 0.0)
                    return new IntervalBound(0.0, included);

                return new IntervalBound(this.val / intervalBound.val, this.included && intervalBound.included);
            }

            public IntervalBound multiply(IntervalBound intervalBound)
            {
                double val;
                bool inc = false;
                // A zero factor yields 0 with that factor's own inclusion, which also keeps 0
                // times infinity at 0 instead of NaN; e.g. [0,0] * [2,+inf] gives [0,0].
                if (this.val == 0.0)
                {
                    val = 0.0;
                    inc = this.included;
                }
                else if (intervalBound.val == 0.0)
                {
                    val = 0.0;
                    inc = intervalBound.included;
                }
                else
                {
                    // Otherwise the product end is reached only when both factor ends are.
                    inc = intervalBound.included && this.included;
                    val = this.val * intervalBound.val;
                }

                return new IntervalBound(val, inc);
            }
        }
        #endregion
    }
}
