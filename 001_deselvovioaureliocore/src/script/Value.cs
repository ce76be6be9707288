/*
 * Defines the abstract base of script values, and every value is also a Scope. Each operation has
 * a default that does not throw: member and index reads and writes and assignment return a
 * ValueInvalid carrying a message, compare returns -99, and isTrue gives false; subclasses
 * override what they support. evaluate with a preferred type converts the value through its
 * ToString text to a string or a number, and otherwise falls back to the value itself.
 */
using System;

namespace de.selvovio.aurelio.core.script
{
    public abstract class Value : Scope
    {

        /// <summary>
        /// Relation kinds passed to comparisons, as ResultItemProxy.max does with
        /// RelationType_greater.
        /// </summary>
        public const int RelationType_eq = 1;
        public const int RelationType_neq = 2;
        public const int RelationType_geq = 3;
        public const int RelationType_leq = 4;
        public const int RelationType_less = 5;
        public const int RelationType_greater = 6;

        /// <summary>
        /// Source location; null when the parameterless constructor is used.
        /// </summary>
        protected Location location;

        public Value(Location location)
        {
            this.location = location;
        }
        public Value()
        {
            this.location = null;
        }

        // convert the value to a boolean value
        public virtual bool isTrue()
        {
            return false;
        }

        /// <summary>
        /// A value that cannot be assigned to reports this through an invalid value naming itself,
        /// not through an exception.
        /// </summary>
        public virtual Value assignTo(Value val, Scope scope, Context context)
        {
            return new de.selvovio.aurelio.core.script.datatypes.ValueInvalid("left side cannot be assigned to (" + ToString() + ")");
        }

        public virtual Value evaluate(Scope scope, Context context)
        {
            return evaluate(scope, context, null);
        }

        /// <summary>
        /// Returns this when no type is requested, when the value already has exactly that type, or
        /// when no conversion applies. ValueString is built from ToString. ValueNumeric is parsed
        /// from ToString with this value's location, and if ValueNumeric.create gives ValueInvalid
        /// the value itself comes back, so a caller asking for a number must check the type it
        /// gets.
        /// </summary>
        public virtual Value evaluate(Scope scope, Context context, Type preferredReturnType)
        {
            if (preferredReturnType != null)
            {
                // GetType equality is exact, so a subclass of the requested type still goes
                // through the conversions below.
                if (GetType() == preferredReturnType)
                {
                    return this;
                }
                if (preferredReturnType == typeof(de.selvovio.aurelio.core.script.datatypes.ValueString))
                {
                    return new de.selvovio.aurelio.core.script.datatypes.ValueString(this.ToString());
                }
                else if (preferredReturnType == typeof(de.selvovio.aurelio.core.script.datatypes.ValueNumeric))
                {
                    String thisString = this.ToString();
                    Value valueNum = de.selvovio.aurelio.core.script.datatypes.ValueNumeric.create(thisString, getLocation());
                    if (!(valueNum is de.selvovio.aurelio.core.script.datatypes.ValueInvalid))
                    {
                        return valueNum;
                    }
                }
            }
            return this;
        }

        public virtual Value getValue(String name, Context context)
        {
            return new de.selvovio.aurelio.core.script.datatypes.ValueInvalid("unknown member '" + name + "'");
        }

        public virtual Value getValue(Value index, Context context)
        {
            return new de.selvovio.aurelio.core.script.datatypes.ValueInvalid("index not supported");
        }

        public virtual Value setValue(String name, Value val, Context context)
        {
            return new de.selvovio.aurelio.core.script.datatypes.ValueInvalid("unknown member '" + name + "'");
        }

        public virtual Value setValue(Value index, Value val, Context context)
        {
            return new de.selvovio.aurelio.core.script.datatypes.ValueInvalid("index not supported");
        }

        public virtual int compare(Value v1, int relationType, Value v2)
        {
            // -99 is the default result, meaning these values cannot be compared;
            // ResultItemProxy.max treats it as an error.
            return (-99);
        }

        /// <summary>
        /// Gives the script-facing name of a type. Value is "any" and ValueCollection is "list". A
        /// lowercased class name starting with "function" becomes "function", and a leading "value"
        /// is cut off, so ValueNumeric becomes "numeric". Any other name comes back lowercased.
        /// </summary>
        public static String typeName(Type c)
        {
            if (c == typeof(Value))
            {
                return "any";
            }
            else if (c == typeof(de.selvovio.aurelio.core.script.datatypes.ValueCollection))
            {
                return "list";
            }
            else
            {
                String name = c.Name.ToLower();
                if (name.StartsWith("function"))
                {
                    name = "function";
                }
                else if (name.StartsWith("value"))
                {
                    name = name.Substring(5);
                }
                return (name);
            }
        }

        public Location getLocation()
        {
            return location;
        }

        public void setLocation(Location location)
        {
            this.location = location;
        }

        public virtual void visit(Visitor visitor)
        {
            // By default a visitor sees only the begin and end of the value, with nothing reported
            // between them.
            visitor.beginValue(this);
            visitor.endValue(this);
        }

        public virtual Boolean IsTrue
        {
            get { return this.isTrue(); }
        }

        public Location Location
        {
            get { return this.getLocation(); }
            set { this.setLocation(value); }
        }

    }
}
