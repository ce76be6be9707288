/*
 * One entry of a collection: an optional string key, null when the item is unnamed, and a value
 * that can be replaced later while the key stays fixed.
 */
namespace de.selvovio.aurelio.core.script.datatypes {
    /*
     * Container for an entry of an ordered collection
	 * 
	 * Entries are either named or unnamed
    */
    public class ValueCollectionItem {
        private string key;
        private Value value;

        public ValueCollectionItem(string key, Value value) {
            this.key = key;
            setValue(value);
        }

        /// <summary>
        /// Unnamed items get a null key; doApply's broadcast reads only the value and adds its
        /// results without keys.
        /// </summary>
        public ValueCollectionItem(Value value) {
            this.key = null;
            setValue(value);
        }

        public string getKey() {
            return key;
        }

        public void setValue(Value value) {
            this.value = value;
        }

        public Value getValue() {
            return value;
        }

        public string Key {
            get {
                return getKey();
            }
        }

        public Value Value {
            get {
                return getValue();
            }
            set {
                setValue(value);
            }
        }

    }
}
