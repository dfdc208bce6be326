/*
 * Holds one listbox entry: a display label, a value of any type, and an integer level that
 * defaults to zero.
 */
namespace Garmerio.Components.FormInput
{
    public class ListboxOption
    {
        public ListboxOption() { }
        /// <summary>
        /// Uses the same string as both label and value.
        /// </summary>
        public ListboxOption(string option)
        {
            Label = option;
            Value = option;
        }

        public ListboxOption(string label, object value, int level = 0)
        {
            Label = label;
            Value = value;
            Level = level;
        }

        public string Label { get; set; }
        public object Value { get; set; }
        public int Level { get; set; }
    }
}
