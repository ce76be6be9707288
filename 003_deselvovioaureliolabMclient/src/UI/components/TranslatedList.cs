using System.Collections.Generic;
using System.Reflection;
using de.selvovio.aurelio.labM.client.util;

namespace de.selvovio.aurelio.labM.client.cs.de.selvovio.aurelio.labM.client.UI.components
{
    /// <summary>
    /// List of items with translated labels, to bind to a combo box with DisplayMember "Label"
    /// and ValueMember "Item".
    /// </summary>
    public class TranslatedList<T> : List<TranslatedList<T>.TranslatedListItem>
    {
        /// <summary>
        /// One entry: the item and the text shown for it.
        /// </summary>
        public class TranslatedListItem
        {
            public TranslatedListItem(T item, string label)
            {
                Item = item;
                Label = label;
            }

            public T Item { get; private set; }

            public string Label { get; private set; }

            /// <summary>
            /// Lists that show items without a DisplayMember, like the CheckedListBox, show this.
            /// </summary>
            public override string ToString()
            {
                return Label;
            }
        }

        /// <summary>
        /// The label of each item is the translation of its property displayPropertyName, or of
        /// the item itself when that is null. With addEmptyEntry the list starts with an entry
        /// holding default(T) (null for classes and nullable values) and an empty label, so that
        /// "nothing chosen" can be shown and chosen.
        /// </summary>
        public TranslatedList(IEnumerable<T> items, string displayPropertyName, bool addEmptyEntry)
        {
            if (addEmptyEntry)
            {
                Add(new TranslatedListItem(default(T), ""));
            }
            foreach (T item in items)
            {
                Add(new TranslatedListItem(item, translate(item, displayPropertyName)));
            }
        }

        private static string translate(T item, string displayPropertyName)
        {
            object value = item;
            if (item != null && displayPropertyName != null)
            {
                PropertyInfo property = item.GetType().GetProperty(displayPropertyName);
                value = property.GetValue(item, null);
            }
            if (value == null)
            {
                return "";
            }
            return I18NDictionary.CurrentI18NDictionary.getI18N(value.ToString());
        }
    }
}
